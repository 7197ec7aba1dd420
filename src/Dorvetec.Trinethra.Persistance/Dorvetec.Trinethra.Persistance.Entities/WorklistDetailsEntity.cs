/*
 * Maps one worklist row: a database-generated identity key, PatientID and VisitID as foreign keys
 * loaded through PatientInfo and VisitInfo, and the accession number, study ID and study
 * description stored as VARCHAR columns of 50, 50 and 200 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class WorklistDetailsEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int WorklistID { get; set; }

        public int PatientID { get; set; }

        public int VisitID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string AccessionNumber { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string StudyID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(200)]
        public string StudyDescription { get; set; }

        [ForeignKey("PatientID")]
        public Patient PatientInfo { get; set; }

        [ForeignKey("VisitID")]
        public PatientVisit VisitInfo { get; set; }
    }
}
