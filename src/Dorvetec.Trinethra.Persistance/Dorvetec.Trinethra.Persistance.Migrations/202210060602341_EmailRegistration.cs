/*
 * Entity Framework migration that creates the standalone EmailRegistrationEntities table with an
 * identity key and three optional Unicode string columns, and drops it on rollback.
 */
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
                    EmailAddress = c.String(maxLength: 100),
                    AppPassword = c.String(maxLength: 200),
                    SmtpServer = c.String(maxLength: 100),
                })
                .PrimaryKey(t => t.Id);

        }

        /// <summary>
        /// No foreign key or index was created in Up, so dropping the table undoes it.
        /// </summary>
        public override void Down()
        {
            DropTable("dbo.EmailRegistrationEntities");
        }
    }
}
