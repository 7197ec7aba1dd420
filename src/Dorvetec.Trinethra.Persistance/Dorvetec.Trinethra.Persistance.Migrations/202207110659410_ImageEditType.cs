namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ImageEditType : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ImageEditType));
        
        string IMigrationMetadata.Id
        {
            get { return "202207110659410_ImageEditType"; }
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
            AddColumn("dbo.Images", "ImageEditType", database => database.Int());
            AddColumn("dbo.Images", "OriginalImageID", database => database.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Images", "OriginalImageID");
            DropColumn("dbo.Images", "ImageEditType");
        }
    }
}
