/*
 * Extends dbo.Images with resolution, IR flag, enhancement level and mask position columns, and
 * adds nullable timer fields to dbo.PatientVisits. It also narrows VideoPath to 500 non-Unicode
 * characters, and Down undoes each step in reverse order.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NeoHDImageUpdate : DbMigration
    {
        public override void Up()
        {
            // ImageResolution stays nullable and holds at most 2 non-Unicode characters; existing
            // rows get "1".
            AddColumn("dbo.Images", "ImageResolution", c => c.String(maxLength: 2, unicode: false, defaultValue: "1"));
            AddColumn("dbo.Images", "IsIR", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Images", "EnhanceLevel", c => c.Int(nullable: false, defaultValue: 0));
            AddColumn("dbo.Images", "MaskXPos", c => c.Int(nullable: false, defaultValue: 0));
            AddColumn("dbo.Images", "MaskYPos", c => c.Int(nullable: false, defaultValue: 0));
            AddColumn("dbo.PatientVisits", "TimerStatus", c => c.Int());
            AddColumn("dbo.PatientVisits", "FAStartTime", c => c.DateTime());
            // Narrowing to 500 characters requires every stored VideoPath to fit.
            AlterColumn("dbo.Images", "VideoPath", c => c.String(maxLength: 500, unicode: false));
        }
        
        public override void Down()
        {
            // Returns VideoPath to an unbounded Unicode string.
            AlterColumn("dbo.Images", "VideoPath", c => c.String());
            DropColumn("dbo.PatientVisits", "FAStartTime");
            DropColumn("dbo.PatientVisits", "TimerStatus");
            DropColumn("dbo.Images", "MaskYPos");
            DropColumn("dbo.Images", "MaskXPos");
            DropColumn("dbo.Images", "EnhanceLevel");
            DropColumn("dbo.Images", "IsIR");
            DropColumn("dbo.Images", "ImageResolution");
        }
    }
}
