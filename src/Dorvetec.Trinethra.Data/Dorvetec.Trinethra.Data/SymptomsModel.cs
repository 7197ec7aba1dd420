namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Per-eye symptom history. Each symptom pairs a duration string with a tri-state status.
    /// Assigning the duration rewrites the status, but assigning the status leaves the duration
    /// untouched, so the two can disagree.
    /// </summary>
    public class SymptomsModel
    {
        #region cDVA
        /// <summary>
        /// Stays null until assigned, which matches the false default of DefectiveVisonLeftStatus.
        /// </summary>
        private string defectiveVisionLeftYears;

        /// <summary>
        /// Left duration in years
        /// </summary>
        public string DefectiveVisonLeftYears
        {
            get { return defectiveVisionLeftYears; }
            // The status follows the value. Null gives false (absent), exactly "NA" gives null
            // (not available), and any other text gives true (present). The text is not parsed and
            // the comparison is ordinal and case-sensitive, so "3", "0" and "na" all give true.
            set
            {
                // Stored before the status is derived, and kept as given with no trimming or
                // checks.
                defectiveVisionLeftYears = value;
                if (value == null)
                {
                    DefectiveVisonLeftStatus = false;
                }
                else if (value == "NA")
                {
                    DefectiveVisonLeftStatus = null;
                }
                else
                {
                    // This overwrites any status assigned earlier. When both values arrive, as
                    // from a binder or deserializer, the duration has to be set first or the
                    // earlier status is lost.
                    DefectiveVisonLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Left Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? DefectiveVisonLeftStatus { get; set; } = false;

        private string defectiveVisionRightYears;
        /// <summary>
        /// Right duration in years
        /// </summary>
        public string DefectiveVisonRightYears
        {
            get { return defectiveVisionRightYears; }
            // Same mapping as the left eye: null gives false, exactly "NA" gives null, any other
            // text gives true.
            set
            {
                defectiveVisionRightYears = value;
                if (value == null)
                {
                    DefectiveVisonRightStatus = false;
                }
                else if (value == "NA")
                {
                    DefectiveVisonRightStatus = null;
                }
                else
                {
                    DefectiveVisonRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Right Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? DefectiveVisonRightStatus { get; set; } = false;
        public string DefectiveVisonNotes { get; set; }
        #endregion

        #region TRAUMA
        private string traumaLeftYears;
        /// <summary>
        /// Left duration in years
        /// </summary>
        public string TraumaLeftYears
        {
            get { return traumaLeftYears; }
            // Null gives false, exactly "NA" gives null, any other text gives true, replacing any
            // TraumaLeftStatus set before.
            set
            {
                traumaLeftYears = value;
                if (value == null)
                {
                    TraumaLeftStatus = false;
                }
                else if (value == "NA")
                {
                    TraumaLeftStatus = null;
                }
                else
                {
                    TraumaLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Left Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? TraumaLeftStatus { get; set; } = false;
        private string traumaRightYears;
        /// <summary>
        /// Right duration in years
        /// </summary>
        public string TraumaRightYears
        {
            get { return traumaRightYears; }
            // Same null / "NA" / other-text mapping, overwriting TraumaRightStatus each time.
            set
            {
                traumaRightYears = value;
                if (value == null)
                {
                    TraumaRightStatus = false;
                }
                else if (value == "NA")
                {
                    TraumaRightStatus = null;
                }
                else
                {
                    TraumaRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Right Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? TraumaRightStatus { get; set; } = false;
        public string TraumaNotes { get; set; }
        #endregion TRAUMA

        #region LOSSOFVISION
        private string lossVisionLeftYears;
        /// <summary>
        /// Left duration in years
        /// </summary>
        public string LossVisionLeftYears
        {
            get { return lossVisionLeftYears; }
            // Same null / "NA" / other-text mapping, overwriting LossVisionLeftStatus each time.
            set
            {
                lossVisionLeftYears = value;
                if (value == null)
                {
                    LossVisionLeftStatus = false;
                }
                else if (value == "NA")
                {
                    LossVisionLeftStatus = null;
                }
                else
                {
                    LossVisionLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Left Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? LossVisionLeftStatus { get; set; } = false;
        private string lossVisionRightYears;
        /// <summary>
        /// Right duration in years
        /// </summary>
        public string LossVisionRightYears
        {
            get { return lossVisionRightYears; }
            // Same null / "NA" / other-text mapping, overwriting LossVisionRightStatus each time.
            set
            {
                lossVisionRightYears = value;
                if (value == null)
                {
                    LossVisionRightStatus = false;
                }
                else if (value == "NA")
                {
                    LossVisionRightStatus = null;
                }
                else
                {
                    LossVisionRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Right Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? LossVisionRightStatus { get; set; } = false;
        public string LossVisionNotes { get; set; }
        #endregion LOSSOFVISION

        #region PAIN
        private string painLeftYears;
        /// <summary>
        /// Left duration in years
        /// </summary>
        public string PainLeftYears
        {
            get { return painLeftYears; }
            // Same null / "NA" / other-text mapping, overwriting PainLeftStatus each time.
            set
            {
                painLeftYears = value;
                if (value == null)
                {
                    PainLeftStatus = false;
                }
                else if (value == "NA")
                {
                    PainLeftStatus = null;
                }
                else
                {
                    PainLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Left Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? PainLeftStatus { get; set; } = false;

        private string painRightYears;
        /// <summary>
        /// Right duration in years
        /// </summary>
        public string PainRightYears
        {
            get { return painRightYears; }
            // Same null / "NA" / other-text mapping, overwriting PainRightStatus each time.
            set
            {
                painRightYears = value;
                if (value == null)
                {
                    PainRightStatus = false;
                }
                else if (value == "NA")
                {
                    PainRightStatus = null;
                }
                else
                {
                    PainRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Right Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? PainRightStatus { get; set; } = false;
        public string PainNotes { get; set; }
        #endregion PAIN

        #region WATERING
        private string wateringLeftYears;
        /// <summary>
        /// Left duration in years
        /// </summary>
        public string WateringLeftYears
        {
            get { return wateringLeftYears; }
            // Same null / "NA" / other-text mapping, overwriting WateringLeftStatus each time.
            set
            {
                wateringLeftYears = value;
                if (value == null)
                {
                    WateringLeftStatus = false;
                }
                else if (value == "NA")
                {
                    WateringLeftStatus = null;
                }
                else
                {
                    WateringLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Left Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? WateringLeftStatus { get; set; } = false;
        private string wateringRightYears;
        /// <summary>
        /// Right duration in years
        /// </summary>
        public string WateringRightYears
        {
            get { return wateringRightYears; }
            // Same null / "NA" / other-text mapping, overwriting WateringRightStatus each time.
            set
            {
                wateringRightYears = value;
                if (value == null)
                {
                    WateringRightStatus = false;
                }
                else if (value == "NA")
                {
                    WateringRightStatus = null;
                }
                else
                {
                    WateringRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Right Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? WateringRightStatus { get; set; } = false;
        public string WateringNotes { get; set; }
        #endregion WATERING

        #region DISCHARGE
        private string dischargeLeftYears;
        /// <summary>
        /// Left duration in years
        /// </summary>
        public string DischargeLeftYears
        {
            get { return dischargeLeftYears; }
            // Same null / "NA" / other-text mapping, overwriting DischargeLeftStatus each time.
            set
            {
                dischargeLeftYears = value;
                if (value == null)
                {
                    DischargeLeftStatus = false;
                }
                else if (value == "NA")
                {
                    DischargeLeftStatus = null;
                }
                else
                {
                    DischargeLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Left Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? DischargeLeftStatus { get; set; } = false;

        private string dischargeRightYears;
        /// <summary>
        /// Right duration in years
        /// </summary>
        public string DischargeRightYears
        {
            get { return dischargeRightYears; }
            // Same null / "NA" / other-text mapping, overwriting DischargeRightStatus each time.
            set
            {
                dischargeRightYears = value;
                if (value == null)
                {
                    DischargeRightStatus = false;
                }
                else if (value == "NA")
                {
                    DischargeRightStatus = null;
                }
                else
                {
                    DischargeRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Right Status
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? DischargeRightStatus { get; set; } = false;
        public string DischargeNotes { get; set; }
        #endregion DISCHARGE

        #region HEADACHE

        /// <summary>
        /// Present or absent
        /// true - Present
        /// false - Absent
        /// null - Not available
        /// </summary>
        public bool? HeadacheType { get; set; } = false;
        /// <summary>
        /// Headache has no per-eye duration, so HeadacheType above is set directly and nothing else
        /// in the class updates it.
        /// </summary>
        public string HeadacheNotes { get; set; }
        public string HeadacheFieldEmptyString { get; set; }
        #endregion HEADACHE
        public string Complaint { get; set; }
        /// <summary>
        /// Shallow copy made field by field, bypassing the setters, so each status is copied as it
        /// stands even if it disagrees with its duration. Every member is a string or nullable
        /// bool, so the copy shares nothing that can be changed in place.
        /// </summary>
        public SymptomsModel Clone()
        {
            return (SymptomsModel)this.MemberwiseClone();
        }

    }
}
