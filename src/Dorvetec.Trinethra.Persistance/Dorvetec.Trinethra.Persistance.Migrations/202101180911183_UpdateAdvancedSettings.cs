namespace Dorvetec.Trinethra.Persistance.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Linq;
    using System.Resources;
    
    public sealed partial class Inital : DbMigration {}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class UpdateAdvancedSettings : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdateAdvancedSettings));

        string IMigrationMetadata.Id {
            get { return "202101180911183_UpdateAdvancedSettings"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }

        private static bool Exists(string tableName)
        {
            using (var ctx = new TrinethraDbContext())
            {
                try
                {
                    ctx.Database.SqlQuery<int>("SELECT 1 FROM " + tableName.Substring(tableName.IndexOf('.') + 1) + " WHERE 1 = 0").ToList();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    
        public override void Up() {
            if (Exists("dbo.AdvancedSettings")) {
                return;
            }
            CreateTable(
                "dbo.AdvancedSettings",
                c => new {
                    AdvancedSettingsID = c.Int(nullable: false, identity: true),
                    LetterSizeMinimumInDegrees = c.Double(nullable: false),
                    LetterSizeRangeInDegrees = c.Double(nullable: false),
                    NumberOfEyesPeripheral = c.Double(nullable: false),
                    NumberOfEyesCentral = c.Double(nullable: false),
                    NumberOfEyesVery_Central = c.Double(nullable: false),
                    PercentageAnomaly = c.Double(nullable: false),
                    ArtisaUpdated = c.String(maxLength: 10, unicode: false),
                    Created_At = c.DateTime(nullable: false),
                    Modified_At = c.DateTime(nullable: false),
                })
                .PrimaryKey(t => t.AdvancedSettingsID);
            CreateTable(
                "dbo.ImageAnalysis",
                c => new {
                    AnalysisID = c.Int(nullable: false, identity: true),
                    ImageID = c.Int(nullable: false),
                    FindingString = c.String(unicode: false),
                    FindingValue = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.AnalysisID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            AddColumn("dbo.MedicalHistories", "GlassPrescription", c => c.String(maxLength: 500, unicode: false));
            AddColumn("dbo.Images", "FocusRegion", c => c.Int(nullable: false));
            AddColumn("dbo.PatientVisits", "POG", c => c.String(maxLength: 50, unicode: false));
            AlterColumn("dbo.PersonalDetails", "BirthWeight", c => c.Int(nullable: true));
            AlterColumn("dbo.PatientVisits", "CurrentWeight", c => c.Int(nullable: true));
        }

        public override void Down() {
            DropForeignKey("dbo.ImageAnalysis", "ImageID", "dbo.Images");
            DropIndex("dbo.ImageAnalysis", new[] { "ImageID" });
            DropColumn("dbo.MedicalHistories", "GlassPrescription");
            DropColumn("dbo.Images", "FocusRegion");
            DropColumn("dbo.PatientVisits", "POG");
        }
    }
}
