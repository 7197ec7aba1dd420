/*
 * Records a patient's systemic illnesses and vitals. Diabetes, hypertension, heart disease and
 * cancer each pair a duration string with a nullable status, and the duration setter derives that
 * status, so callers normally set the duration and read the status. Diabetes and heart disease
 * also carry a separate family-history flag. The status also has a public setter, so whichever of
 * the pair is written last decides it: setting a status and then the duration overwrites the
 * status. Clone copies every member, all strings, bools and decimals, so editing the copy leaves
 * the original unchanged.
 */
namespace Dorvetec.Trinethra.Data
{
    public class SystemicIllnessModel
    {
        #region DIABETES

        /// <summary>
        /// Written only through DiabetesDuration; assigning this field directly leaves
        /// DiabetesStatus unchanged, and the same holds for the other backing fields below.
        /// </summary>
        private string diabetesDuration;
        /// <summary>
        /// Duration in years
        /// </summary>
        public string DiabetesDuration
        {
            get { return diabetesDuration; }
            // Null gives false, exactly "NA" gives null, and anything else gives true. The
            // comparison is ordinal and case-sensitive, so "na" or "" also gives true. For
            // example, "5" sets DiabetesStatus to true.
            set
            {
                diabetesDuration = value;
                if (value == null)
                {
                    DiabetesStatus = false;
                }
                else if (value == "NA")
                {
                    DiabetesStatus = null;
                }
                else
                {
                    DiabetesStatus = true;
                }
            }
        }

        /// <summary>
        /// Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? DiabetesStatus { get; set; } = false;
        /// <summary>
        /// Plain bool that the duration setter never touches; it defaults to false.
        /// </summary>
        public bool DiabetesFMHX { get; set; } = false;
        public string DiabetesNotes { get; set; }
        #endregion DIABETES

        #region HYPERTENSION

        private string hyperDuration;
        /// <summary>
        /// Spelled Hypertention, unlike HypertensionStatus. Its setter follows the same null, "NA"
        /// or other mapping as DiabetesDuration.
        /// </summary>
        public string HypertentionDuration
        {
            get { return hyperDuration; }
            set
            {
                hyperDuration = value;
                if (value == null)
                {
                    HypertensionStatus = false;
                }
                else if (value == "NA")
                {
                    HypertensionStatus = null;
                }
                else
                {
                    HypertensionStatus = true;
                }
            }
        }

        /// <summary>
        /// Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? HypertensionStatus { get; set; } = false;
        public string HypertentionNotes { get; set; }
        #endregion HYPERTENSION

        #region HEARTDISEASE

        private string heartDiseaseYears;
        /// <summary>
        /// Duration in years
        /// </summary>
        public string HeartDiseaseYears
        {
            get { return heartDiseaseYears; }
            set
            {
                heartDiseaseYears = value;
                if (value == null)
                {
                    HeartDiseaseStatus = false;
                }
                else if (value == "NA")
                {
                    HeartDiseaseStatus = null;
                }
                else
                {
                    HeartDiseaseStatus = true;
                }
            }
        }

        /// <summary>
        /// Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? HeartDiseaseStatus { get; set; } = false;
        /// <summary>
        /// Like DiabetesFMHX, kept apart from the heart disease duration and status.
        /// </summary>
        public bool HeartDiseaseFMHX { get; set; } = false;
        public string HeartDiseaseNotes { get; set; }
        #endregion HEARTDISEASE

        #region CANCER

        private string cancerDuration;
        /// <summary>
        /// Disease duration in years
        /// </summary>
        public string CancerDuration
        {
            get { return cancerDuration; }
            set
            {
                cancerDuration = value;
                if (value == null)
                {
                    CancerStatus = false;
                }
                else if (value == "NA")
                {
                    CancerStatus = null;
                }
                else
                {
                    CancerStatus = true;
                }
            }
        }

        /// <summary>
        /// Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? CancerStatus { get; set; } = false;
        public string CancerNotes { get; set; }
        #endregion CANCER
        /// <summary>
        /// Vitals default to 0 and have no range or unit checks here.
        /// </summary>
        public decimal Height { get; set; }
        public decimal Weight { get; set; }
        public decimal BpSys { get; set; }
        public decimal BpDya { get; set; }
        public SystemicIllnessModel Clone()
        {
            return (SystemicIllnessModel)this.MemberwiseClone();
        }
    }
}
