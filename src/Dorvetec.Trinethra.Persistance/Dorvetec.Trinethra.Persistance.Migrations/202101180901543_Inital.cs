/*
 * Undoes an Entity Framework 6 code-first schema. Down removes the foreign keys first, then the
 * indexes, then the tables. The IMigrationMetadata members tell the migrator which migration this
 * is and what model it leads to. The target model is read from the resource file that belongs to
 * this class. Because every constraint is gone before any DropTable runs, the table drops need no
 * set order among themselves. A DropTable moved above a foreign-key drop that touches its table
 * would be rejected.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    public sealed partial class Inital : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Looks up resources by this class's type, so it loads the resources compiled with Inital;
        /// the Target getter depends on it.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(Inital));

        /// <summary>
        /// Key the migrator records for this migration; its timestamp prefix orders it among other
        /// migrations.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "202101180901543_Inital"; }
        }

        /// <summary>
        /// Returns null, so no source model snapshot is given for this migration.
        /// </summary>
        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        /// <summary>
        /// Reads the serialized target model stored under the "Target" resource key; if that entry
        /// is absent, GetString returns null.
        /// </summary>
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        /// <summary>
        /// Works in three passes so that no drop meets a dependent object still in place.
        /// </summary>
        public override void Down()
        {
            // A table referenced by a constraint, such as dbo.Images or dbo.Patients, cannot be
            // dropped while that constraint exists. The three Spoolers keys each point at
            // dbo.StatusTypes.
            this.DropForeignKey("dbo.AnnotationTextEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.Spoolers", "DorvetecCare_Status", "dbo.StatusTypes");
            this.DropForeignKey("dbo.Spoolers", "EHR_Status", "dbo.StatusTypes");
            this.DropForeignKey("dbo.Spoolers", "DICOM_Status", "dbo.StatusTypes");
            this.DropForeignKey("dbo.Spoolers", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.PupilInformationEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.PersonalDetails", "PatientID", "dbo.Patients");
            this.DropForeignKey("dbo.MedicalHistories", "PatientID", "dbo.Patients");
            this.DropForeignKey("dbo.LesionInformationEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.ImageAnalysis", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.AnnotationEllipseEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.DiscandCupInformationEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.ContactDetails", "PatientID", "dbo.Patients");
            this.DropForeignKey("dbo.AnnotationArrowEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.AnnotationEntities", "ImageID", "dbo.Images");
            this.DropForeignKey("dbo.Images", "VisitID", "dbo.PatientVisits");
            this.DropForeignKey("dbo.PatientVisits", "PatientID", "dbo.Patients");
            // Each index is named by table and column list. All but the MRN index on dbo.Patients
            // match a foreign-key column dropped above.
            this.DropIndex("dbo.AnnotationTextEntities", new[] { "ImageID" });
            this.DropIndex("dbo.Spoolers", new[] { "DorvetecCare_Status" });
            this.DropIndex("dbo.Spoolers", new[] { "EHR_Status" });
            this.DropIndex("dbo.Spoolers", new[] { "DICOM_Status" });
            this.DropIndex("dbo.Spoolers", new[] { "ImageID" });
            this.DropIndex("dbo.PupilInformationEntities", new[] { "ImageID" });
            this.DropIndex("dbo.PersonalDetails", new[] { "PatientID" });
            this.DropIndex("dbo.MedicalHistories", new[] { "PatientID" });
            this.DropIndex("dbo.LesionInformationEntities", new[] { "ImageID" });
            this.DropIndex("dbo.ImageAnalysis", new[] { "ImageID" });
            this.DropIndex("dbo.AnnotationEllipseEntities", new[] { "ImageID" });
            this.DropIndex("dbo.DiscandCupInformationEntities", new[] { "ImageID" });
            this.DropIndex("dbo.ContactDetails", new[] { "PatientID" });
            this.DropIndex("dbo.AnnotationArrowEntities", new[] { "ImageID" });
            this.DropIndex("dbo.Patients", new[] { "MRN" });
            this.DropIndex("dbo.PatientVisits", new[] { "PatientID" });
            this.DropIndex("dbo.Images", new[] { "VisitID" });
            this.DropIndex("dbo.AnnotationEntities", new[] { "ImageID" });
            // With no constraints left, tables can be dropped. Several, such as
            // dbo.ToolsConfigurations and dbo.Devices, had no foreign keys dropped above.
            this.DropTable("dbo.ToolsConfigurations");
            this.DropTable("dbo.AnnotationTextEntities");
            this.DropTable("dbo.StatusTypes");
            this.DropTable("dbo.Spoolers");
            this.DropTable("dbo.ReportTemplateEntities");
            this.DropTable("dbo.PupilInformationEntities");
            this.DropTable("dbo.PrintSettings");
            this.DropTable("dbo.PersonalDetails");
            this.DropTable("dbo.MedicalHistories");
            this.DropTable("dbo.LesionInformationEntities");
            this.DropTable("dbo.ImagingSettings");
            this.DropTable("dbo.ImageAnalysis");
            this.DropTable("dbo.EmailSettings");
            this.DropTable("dbo.AnnotationEllipseEntities");
            this.DropTable("dbo.DiscandCupInformationEntities");
            this.DropTable("dbo.DICOMConfigurations");
            this.DropTable("dbo.Devices");
            this.DropTable("dbo.ContactDetails");
            this.DropTable("dbo.AuditTrailEntities");
            this.DropTable("dbo.AnnotationArrowEntities");
            this.DropTable("dbo.Patients");
            this.DropTable("dbo.PatientVisits");
            this.DropTable("dbo.Images");
            this.DropTable("dbo.AnnotationEntities");
            this.DropTable("dbo.AdvancedSettings");
        }
    }
}
