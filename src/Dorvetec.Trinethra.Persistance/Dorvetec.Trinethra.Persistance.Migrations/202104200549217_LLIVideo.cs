/*
 * Adds a required integer LLIVideoDuration column to dbo.ImagingSettings, giving existing rows the
 * value 3, and drops it on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class LLIVideo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ImagingSettings", "LLIVideoDuration", c => c.Int(nullable: false, defaultValue: 3));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ImagingSettings", "LLIVideoDuration");
        }
    }
}
