/*
 * Entity Framework migration that adds an optional non-Unicode General column with no length limit
 * to ImagingSettings, and drops it on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RGBSettings : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ImagingSettings", "General", c => c.String(unicode: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ImagingSettings", "General");
        }
    }
}
