/*
 * Entity Framework migration that creates the DeviceHealthEntities table, each row linked to a
 * dbo.Devices row through a required DeviceID, and drops it again on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DeviceHealth : DbMigration
    {
        public override void Up()
        {
            // Status is a non-Unicode string of at most 1000 characters; the index on DeviceID
            // supports lookups through the foreign key.
            CreateTable(
                "dbo.DeviceHealthEntities",
                c => new
                    {
                        DeviceHealthID = c.Int(nullable: false, identity: true),
                        DeviceID = c.Int(nullable: false),
                        Status = c.String(maxLength: 1000, unicode: false),
                    })
                .PrimaryKey(t => t.DeviceHealthID)
                .ForeignKey("dbo.Devices", t => t.DeviceID)
                .Index(t => t.DeviceID);
            
        }
        
        public override void Down()
        {
            // The foreign key and the index go first because the table they belong to is dropped
            // last.
            DropForeignKey("dbo.DeviceHealthEntities", "DeviceID", "dbo.Devices");
            DropIndex("dbo.DeviceHealthEntities", new[] { "DeviceID" });
            DropTable("dbo.DeviceHealthEntities");
        }
    }
}
