/*
 * Entity Framework migration that creates the ImageDetailsEntities table, each row tied to a
 * dbo.Images row through a required ImageID, and drops it on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ImageDetails : DbMigration
    {
        public override void Up()
        {
            // Details has no maxLength, so it is a non-Unicode string of unlimited length.
            CreateTable(
                "dbo.ImageDetailsEntities",
                c => new
                    {
                        DetailsID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        Details = c.String(unicode: false),
                    })
                .PrimaryKey(t => t.DetailsID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
        }
        
        public override void Down()
        {
            // Down reverses Up in the opposite order: the foreign key and the index are removed
            // before the table.
            DropForeignKey("dbo.ImageDetailsEntities", "ImageID", "dbo.Images");
            DropIndex("dbo.ImageDetailsEntities", new[] { "ImageID" });
            DropTable("dbo.ImageDetailsEntities");
        }
    }
}
