/*
 * Holds a patient's medical and ocular history as one wide row, with a key generated by the
 * database and PatientID tied to the Patient navigation. Most conditions follow one pattern: Left
 * and Right strings for each side, a boolean FMHX flag and a free-text Notes string, each stored
 * as VARCHAR with a StringLength cap. VisitID and the numeric readings are plain columns with no
 * relationship or range checks declared here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class MedicalHistory
    {
        #region Properties

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int HistoryID { get; set; }

        /// <summary>
        /// ForeignKey names PatientID as the key behind this navigation, so setting either one
        /// links the row to a patient, and the non-nullable int makes that link required.
        /// </summary>
        [ForeignKey("PatientID")]
        public Patient PatientIDFK { get; set; }
        public int PatientID { get; set; }
        /// <summary>
        /// VisitID has no ForeignKey or navigation, so it is stored as a plain integer and nothing
        /// in this class ties it to a visit row.
        /// </summary>
        public int VisitID { get; set; }
        /// <summary>
        /// The cataract and eye-surgery side fields hold at most 10 characters, against 50 for
        /// glaucoma and retinopathy.
        /// </summary>
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string CataractLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string CataractRight { get; set; }
        /// <summary>
        /// Each FMHX flag is a non-nullable bool, so an unset flag is saved as false rather than as
        /// missing.
        /// </summary>
        public bool CataractFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string CataractNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string EyeSurgeryLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string EyeSurgeryRight { get; set; }
        public bool EyeSurgeryFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string EyeSurgeryNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string GlaucomaLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string GlaucomaRight { get; set; }
        public bool GlaucomaFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string GlaucomaNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string RetinopathyLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string RetinopathyRight { get; set; }
        public bool RetinopathyFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string RetinopathyNotes { get; set; }
        /// <summary>
        /// Diabetes, HeartDisease and HyperTension each keep one value with no Left and Right pair.
        /// </summary>
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string Diabetes { get; set; }
        
        public bool DiabetesFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string DiabetesNotes { get; set; }

        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string HeartDisease { get; set; }

        public bool HeartDiseaseFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string HeartDiseaseNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string HyperTension { get; set; }
        public bool HyperTensionFMHX { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string HyperTensionNotes { get; set; }

        //Medical History
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string weightType { get; set; }
        /// <summary>
        /// These decimals carry no precision attribute, so the store's default decimal precision
        /// applies.
        /// </summary>
        public decimal BpSys { get; set; }
        public decimal BpDya { get; set; }
        /// <summary>
        /// These are non-nullable ints, so a reading that was never entered is saved as 0 and
        /// cannot be told apart from a real zero.
        /// </summary>
        public int HemoglobinA { get; set; }
        public int FBS { get; set; }
        public int PPBS { get; set; }

        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string DefectiveVisonNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string DefectiveVisonLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string DefectiveVisonRight { get; set; }
        /// <summary>
        /// HeadacheType is a nullable bool, so null means no answer was stored, unlike the FMHX
        /// flags, which fall back to false.
        /// </summary>
        public bool? HeadacheType { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string HeadacheNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string TraumaNotes { get; set; }
        /// <summary>
        /// The two sides have different limits here: TraumaLeft holds up to 500 characters and
        /// TraumaRight up to 50.
        /// </summary>
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string TraumaLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string TraumaRight { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string LossVisionNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string LossVisionLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string LossVisionRight { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string PainNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string PainLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string PainRight { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string WateringNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string WateringLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string WateringRight { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string DischargeNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string DischargeLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string DischargeRight { get; set; }
        /// <summary>
        /// WearingGlasses is nullable as well, so null, true and false are three distinct stored
        /// states.
        /// </summary>
        public bool? WearingGlasses { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string WearingGlassesNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string EyePrescriptionNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string OtherOcularSurgery { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string OtherOcularSurgeryNotes { get; set; }
        /// <summary>
        /// IOP values are text of at most 10 characters, so a reading such as "21.5" is saved as a
        /// string and is not parsed or range-checked here.
        /// </summary>
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string IOPLeft { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string IOPRight { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string IOPNotes { get; set; }
        /// <summary>
        /// Durations are free text of up to 50 characters rather than numbers, so no unit or format
        /// is enforced.
        /// </summary>
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string DiabetesDuration { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string HypertentionDuration { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string HeartdieseaseDuration { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string CancerDuration { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string CancerNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string HeartdieseaseNotes { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string HypertentionNotes { get; set; }
        /// <summary>
        /// Height and weight are decimals with no unit of their own, and weightType above is a
        /// separate 50-character string stored with them.
        /// </summary>
        public decimal Height { get; set; }
        public decimal weight { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string GlassPrescription { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string EyePrescription { get; set; }
        #endregion

    }
}
