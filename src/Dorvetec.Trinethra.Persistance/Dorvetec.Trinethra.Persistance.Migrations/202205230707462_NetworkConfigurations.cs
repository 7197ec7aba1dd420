/*
 * Creates dbo.NetworkConfigurationsEntities, a table of typed configuration values keyed by an
 * auto-incrementing integer, and drops it on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NetworkConfigurations : DbMigration
    {
        public override void Up()
        {
            // ConfigurationValue is the only optional column and has no length limit; the type,
            // key and both dates are required.
            CreateTable(
                "dbo.NetworkConfigurationsEntities",
                c => new
                    {
                        NetworkConfigurationID = c.Int(nullable: false, identity: true),
                        ConfigurationValue = c.String(unicode: false),
                        ConfigurationType = c.Int(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.NetworkConfigurationID);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.NetworkConfigurationsEntities");
        }
    }
}
