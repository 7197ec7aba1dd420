/*
 * Holds one refraction record, linked to PatientVisit through VisitID and to Patient through
 * PatientID. Because both keys are stored side by side, nothing here checks that the visit belongs
 * to that patient. Every reading is a VARCHAR(10) string rather than a number, so it keeps
 * whatever text format the caller supplies, and any entry longer than ten characters exceeds the
 * column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class RefractionDetails
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int RefractionID{ get; set; }
        /// <summary>
        /// Both foreign keys are non-nullable ints, which makes both relationships required: a
        /// record cannot be saved without a patient and a visit.
        /// </summary>
        public int PatientID { get; set; }//FK
        public int VisitID { get; set; }//FK
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string RefractionType{ get; set; }
        /// <summary>
        /// Distance values come in OD, OS and Both variants. The UCVA group and the SPH, CYL and
        /// AXIS group follow the same per-eye pattern, and the Near block below repeats the layout.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceOD{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceBoth { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string UCVADistanceOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string UCVADistanceOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string UCVADistanceBoth { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceSPHOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceCYLOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceAXISOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceSPHOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceCYLOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string DistanceAXISOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearBoth { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string UCVANearOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string UCVANearOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string UCVANearBoth { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearSPHOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearCYLOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearAXISOD { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearSPHOS { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearCYLOS { get; set; }
        /// <summary>
        /// RefrationCorrection is a single value for the whole record, not a per-eye pair. It sits
        /// between NearCYLOS and NearAXISOS, so NearAXISOS appears below it.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string RefrationCorrection { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string NearAXISOS { get; set; }
        
        [ForeignKey("VisitID")]
        public PatientVisit VisitIDFK { get; set; }//Nav Property
        
        [ForeignKey("PatientID")]
        public Patient PatientIDFK { get; set; }//Nav Property
        
    }
}
