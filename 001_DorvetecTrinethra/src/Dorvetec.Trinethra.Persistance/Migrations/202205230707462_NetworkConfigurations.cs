namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NetworkConfigurations : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.NetworkConfigurationsEntities",
                c => new
                    {
                        NetworkConfigurationID = c.Int(nullable: false, identity: true),
                        DeviceID = c.Int(nullable: false),
                        ProductCode = c.String(maxLength: 1000),
                        AutoSearhImportPath = c.Int(nullable: false),
                        UpdateDate = c.DateTime(nullable: false),
                        CreateDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.NetworkConfigurationID);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.NetworkConfigurationsEntities");
        }
    }
}
