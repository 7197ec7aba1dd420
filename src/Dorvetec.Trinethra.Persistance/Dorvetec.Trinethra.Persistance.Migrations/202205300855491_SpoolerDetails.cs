namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class SpoolerDetails : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SpoolerDetails));
        
        string IMigrationMetadata.Id
        {
            get { return "202205300855491_SpoolerDetails"; }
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
            DropIndex("dbo.Spoolers", new[] { "ImageID" });
            AddColumn("dbo.Spoolers", "Details", database => database.String(unicode: false));
            AlterColumn("dbo.Spoolers", "VisitID", database => database.Int());
            AlterColumn("dbo.Spoolers", "ImageID", database => database.Int());
            CreateIndex("dbo.Spoolers", "ImageID");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Spoolers", new[] { "ImageID" });
            AlterColumn("dbo.Spoolers", "ImageID", database => database.Int(nullable: false));
            AlterColumn("dbo.Spoolers", "VisitID", database => database.Int(nullable: false));
            DropColumn("dbo.Spoolers", "Details");
            CreateIndex("dbo.Spoolers", "ImageID");
        }
    }
}
