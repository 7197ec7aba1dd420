/*
 * Entity Framework migration that adds an optional non-Unicode EyePrescriptionNotes column of up
 * to 500 characters to MedicalHistories, and removes it on rollback.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class EyePrescriptionNotes : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MedicalHistories", "EyePrescriptionNotes", c => c.String(maxLength: 500, unicode: false));
        }
        
        public override void Down()
        {
            // Any notes stored in the column are lost.
            DropColumn("dbo.MedicalHistories", "EyePrescriptionNotes");
        }
    }
}
