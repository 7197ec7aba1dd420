/*
 * Entity Framework migration that adds an optional non-Unicode EyePrescription column of up to 500
 * characters to MedicalHistories, and removes it on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class EyePrescription : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MedicalHistories", "EyePrescription", c => c.String(maxLength: 500, unicode: false));
        }
        
        public override void Down()
        {
            // Dropping the column discards any values stored in it.
            DropColumn("dbo.MedicalHistories", "EyePrescription");
        }
    }
}
