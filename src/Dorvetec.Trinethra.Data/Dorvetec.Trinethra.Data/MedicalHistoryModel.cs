using Dorvetec.Trinethra.Util;
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Entry to the table MedicalHistory
    /// </summary>
    public class MedicalHistoryModel
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        public int HistoryID { get; set; }

        /// <summary>
        /// Foreign Key
        /// </summary>
        public int PatientID { get; set; }

        /// <summary>
        /// Foreign Key
        /// </summary>
        public int VisitID { get; set; }

        #region OcularHistory

        /// <summary>
        /// Flag cataract left affected
        /// </summary>
        public bool? CataractLeftAffected { get; set; }

        /// <summary>
        /// Flag cataract right affected
        /// </summary>
        public bool? CataractRightAffected { get; set; }

        /// <summary>
        /// Cataract left years suffering
        /// </summary>
        public string CataractLeftYears { get; set; }

        /// <summary>
        /// Cataract right years suffering
        /// </summary>
        public string CataractRightYears { get; set; }

        /// <summary>
        /// Cataract family history
        /// </summary>
        public bool? CataractFMHX { get; set; }

        /// <summary>
        /// Cataract notes
        /// </summary>
        public string CataractNotes { get; set; }

        /// <summary>
        /// Eye surgery left affected
        /// </summary>
        public bool? EyeSurgeryLeftAffected { get; set; }

        /// <summary>
        /// Eye surgery right affected
        /// </summary>
        public bool? EyeSurgeryRightAffected { get; set; }

        /// <summary>
        /// Eye surgery left years suffering
        /// </summary>
        public string EyeSurgeryLeftYears { get; set; }

        /// <summary>
        /// Eye surgery right years suffering
        /// </summary>
        public string EyeSurgeryRightYears { get; set; }

        /// <summary>
        /// Eye surgery family history
        /// </summary>
        public bool? EyeSurgeryFMHX { get; set; }

        /// <summary>
        /// Eye surgery notes
        /// </summary>
        public string EyeSurgeryNotes { get; set; }

        /// <summary>
        /// Glaucoma left affected
        /// </summary>
        public bool? GlaucomaLeftAffected { get; set; }

        /// <summary>
        /// Glaucoma right affected
        /// </summary>
        public bool? GlaucomaRightAffected { get; set; }

        /// <summary>
        /// Glaucoma left years suffering
        /// </summary>
        public string GlaucomaLeftYears { get; set; }

        /// <summary>
        /// Glaucoma right years suffering
        /// </summary>
        public string GlaucomaRightYears { get; set; }

        /// <summary>
        /// Glaucoma family history
        /// </summary>
        public bool? GlaucomaFMHX { get; set; }

        /// <summary>
        /// Glaucoma notes
        /// </summary>
        public string GlaucomaNotes { get; set; }

        /// <summary>
        /// Retinopathy left affected
        /// </summary>
        public bool? RetinopathyLeftAffected { get; set; }

        /// <summary>
        /// Retinopathy right affected
        /// </summary>
        public bool? RetinopathyRightAffected { get; set; }

        /// <summary>
        /// Retinopathy left years
        /// </summary>
        public string RetinopathyLeftYears { get; set; }

        /// <summary>
        /// Retinopathy right years
        /// </summary>
        public string RetinopathyRightYears { get; set; }

        /// <summary>
        /// Retinopathy family history
        /// </summary>
        public bool? RetinopathyFMHX { get; set; }

        /// <summary>
        /// Retinopathy notes
        /// </summary>
        public string RetinopathyNotes { get; set; }

        #endregion OcularHistory

        #region SystemicHistory

        /// <summary>
        /// Diabetes duration
        /// </summary>
        public string DiabetesYears { get; set; }

        /// <summary>
        /// Family history Diabetes
        /// </summary>
        public bool? DiabetesFMHX { get; set; }

        /// <summary>
        /// Diabetes notes
        /// </summary>
        public string DiabetesNotes { get; set; }

        /// <summary>
        /// HeartDisease duration
        /// </summary>
        public string HeartDiseaseYears { get; set; }

        /// <summary>
        /// Family history HeartDisease
        /// </summary>
        public bool? HeartDiseaseFMHX { get; set; }

        /// <summary>
        /// HeartDisease notes
        /// </summary>
        public string HeartDiseaseNotes { get; set; }

        /// <summary>
        /// HyperTension duration
        /// </summary>
        public string HyperTensionYears { get; set; }

        /// <summary>
        /// Family history HyperTension
        /// </summary>
        public bool? HyperTensionFMHX { get; set; }

        /// <summary>
        /// HyperTension notes
        /// </summary>
        public string HyperTensionNotes { get; set; }

        /// <summary>
        /// Diabetes current status
        /// </summary>
        public bool? DiabetesPresent { get; set; }

        /// <summary>
        /// Hypertension current status
        /// </summary>
        public bool? HypertensionPresent { get; set; }

        /// <summary>
        /// Heart disease current status
        /// </summary>
        public bool? HeartDiseasePresent { get; set; }

        /// <summary>
        /// Cancer current status
        /// </summary>
        public bool? CancerPresent { get; set; }

        #endregion SystemicHistory
    }
}
