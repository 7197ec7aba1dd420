/*
 * Maps one visit per row through Entity Framework data annotations. The database assigns VisitID
 * on insert, and PatientID ties the visit to a Patient through the PatientIDFK navigation.
 * RefractionDetails rows point back at VisitID. Each string column pairs VARCHAR with a
 * StringLength cap, so the cap is both the column width and the validation limit on save.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class PatientVisit
    {
        /// <summary>
        /// Identity key: leave it at zero when adding a visit, because the database supplies the
        /// value and it is read back after the save.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int VisitID{ get; set; }
        /// <summary>
        /// This is a required foreign key (a non-nullable int), wired through the ForeignKey
        /// attribute on PatientIDFK. It must match the key of an existing patient.
        /// </summary>
        public int PatientID{ get; set; }
        public DateTime VisitDate{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string Complaint{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string Medication{ get; set; }
        public bool IsImported{ get; set; }
        public bool Active{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string OSFindings{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string ODFindings{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string Recommondation{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string VisitLocation{ get; set; }
        public DateTime DateCreated{ get; set; }
        public DateTime DateUpdated{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(200)]
        public string ReportName { get; set; }
        /// <summary>
        /// Unlike DateCreated and DateUpdated, this is nullable, so a visit with no generated
        /// report stores null here instead of a default date.
        /// </summary>
        public DateTime? ReportGenerated { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string Location { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(200)]
        public string Notes { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string ProductName { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string POG { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string PMA { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string Pathology { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string ReferredDoctor { get; set; }
        /// <summary>
        /// Nullable int, so a missing weight is stored as null rather than 0, and a fractional
        /// value cannot be held.
        /// </summary>
        public int? CurrentWeight { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string Classification { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string Operator { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string ReadingDoctor { get; set; }
        public int? TimerStatus { get; set; }
        public DateTime? FAStartTime { get; set; }

        [ForeignKey("PatientID")]
        public Patient PatientIDFK{ get; set; }
    }
}
