namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public partial class EmailRegistration : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.EmailRegistrationEntities",
                c => new
                {
                    Id = c.Int(nullable: false, identity: true),
                    DeviceSerialNo = c.String(),
                    OwnerEmail = c.String(maxLength: 50, unicode: false),
                    OwnerMobile = c.String(maxLength: 50, unicode: false),
                })
                .PrimaryKey(t => t.Id);

        }

        public override void Down()
        {
            DropTable("dbo.EmailRegistrationEntities");
        }
    }
}
