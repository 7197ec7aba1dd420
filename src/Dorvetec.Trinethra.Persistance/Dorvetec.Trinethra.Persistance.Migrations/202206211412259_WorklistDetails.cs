namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class WorklistDetails : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(WorklistDetails));
        
        string IMigrationMetadata.Id
        {
            get { return "202206211412259_WorklistDetails"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.WorklistDetailsEntities",
                t => new
                    {
                        WorklistID = t.Int(nullable: false, identity: true),
                        PatientID = t.Int(nullable: false),
                        VisitID = t.Int(nullable: false),
                        AccessionNumber = t.String(maxLength: 50, unicode: false),
                        StudyID = t.String(maxLength: 50, unicode: false),
                        StudyDescription = t.String(maxLength: 200, unicode: false),
                    })
                .PrimaryKey(t => t.WorklistID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .ForeignKey("dbo.PatientVisits", t => t.VisitID)
                .Index(t => t.PatientID)
                .Index(t => t.VisitID);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.WorklistDetailsEntities", "VisitID", "dbo.PatientVisits");
            DropForeignKey("dbo.WorklistDetailsEntities", "PatientID", "dbo.Patients");
            DropIndex("dbo.WorklistDetailsEntities", new[] { "VisitID" });
            DropIndex("dbo.WorklistDetailsEntities", new[] { "PatientID" });
            DropTable("dbo.WorklistDetailsEntities");
        }
    }
}
