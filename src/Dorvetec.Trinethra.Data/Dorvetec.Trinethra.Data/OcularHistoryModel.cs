/*
 * Holds one visit's ocular history and keeps six nullable status flags in step with the year
 * strings for cataract, glaucoma and retinopathy in each eye. Writing a Years property stores the
 * text in a private field and then sets the matching Status flag, so each flag reflects whichever
 * Years value was written last. The Status properties also have public setters, and a later Years
 * write overwrites a flag that was set directly. The constructor gives both prescription objects
 * fresh eye readings, and Clone copies the instance shallowly.
 */
namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Ocular history details
    /// </summary>
    public class OcularHistoryModel
    {
        /// <summary>
        /// Property initializers run before this body, so the status flags are already false here.
        /// The body only builds the two prescriptions, each with new OS and OD Power objects and an
        /// IPD of 0, so Power.OS or RefractionReadings.OD can be read straight after construction
        /// without meeting null.
        /// </summary>
        public OcularHistoryModel()
        {
            Power = new GlassPrescription
            {
                OS = new Power(),
                OD = new Power(),
                IPD = 0.0d
            };
            // This is a separate instance from Power, so editing one prescription on this object
            // never changes the other.
            RefractionReadings = new GlassPrescription
            {
                OS = new Power(),
                OD = new Power(),
                IPD = 0.0d
            };
        }

        /// <summary>
        /// Defaults to false to match the null backing field, which the CataractLeftYears setter
        /// also maps to false, so a new object reads as not affected.
        /// </summary>
        public bool? CataractLeftStatus { get; set; } = false;

        public bool? CataractRightStatus { get; set; } = false;

        public bool? GlaucomaLeftStatus { get; set; } = false;

        public bool? GlaucomaRightStatus { get; set; } = false;

        public bool? RetinopathyLeftStatus { get; set; } = false;

        public bool? RetinopathyRightStatus { get; set; } = false;
        /// <summary>
        /// Unlike the six flags above, no Years setter drives this one; it changes only when
        /// assigned directly.
        /// </summary>
        public bool? WearingGlassesStatus { get; set; } = false;

        /// <summary>
        /// Cataract left years affected
        /// </summary>
        public string CataractLeftYears
        {
            get
            {
                return _cataractLeftYears;
            }

            // Stores the text, then derives CataractLeftStatus: null gives false, the exact string
            // "NA" gives null, and any other text gives true. For example, "3" sets true, and "na"
            // also sets true because string == is ordinal and case-sensitive.
            set
            {
                _cataractLeftYears = value;
                if (value == null)
                {
                    CataractLeftStatus = false;
                }
                else if (value == "NA")
                {
                    CataractLeftStatus = null;
                }
                else
                {
                    CataractLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Cataract right eye affected
        /// </summary>
        public string CataractRightYears
        {
            get
            {
                return _cataractRightYears;
            }

            // Same mapping as CataractLeftYears, applied to CataractRightStatus.
            set
            {
                _cataractRightYears = value;
                if (value == null)
                {
                    CataractRightStatus = false;
                }
                else if (value == "NA")
                {
                    CataractRightStatus = null;
                }
                else
                {
                    CataractRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Cataract notes
        /// </summary>
        public string CataractNotes { get; set; }

        /// <summary>
        /// Cataract family history
        /// </summary>
        public bool CataractFMHX { get; set; }

        /// <summary>
        /// Glaucoma left eye affected
        /// </summary>
        public string GlaucomaLeftYears
        {
            get
            {
                return _glaucomaLeftYears;
            }

            // Same mapping as CataractLeftYears, applied to GlaucomaLeftStatus.
            set
            {
                _glaucomaLeftYears = value;
                if (value == null)
                {
                    GlaucomaLeftStatus = false;
                }
                else if (value == "NA")
                {
                    GlaucomaLeftStatus = null;
                }
                else
                {
                    GlaucomaLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Glaucoma right years affected
        /// </summary>
        public string GlaucomaRightYears
        {
            get
            {
                return _glaucomaRightYears;
            }

            // Same mapping as CataractLeftYears, applied to GlaucomaRightStatus.
            set
            {
                _glaucomaRightYears = value;
                if (value == null)
                {
                    GlaucomaRightStatus = false;
                }
                else if (value == "NA")
                {
                    GlaucomaRightStatus = null;
                }
                else
                {
                    GlaucomaRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Glaucoma notes
        /// </summary>
        public string GlaucomaNotes { get; set; }

        /// <summary>
        /// Glaucoma family history
        /// </summary>
        public bool GlaucomaFMHX { get; set; }

        /// <summary>
        /// Retinopathy left eye affected
        /// </summary>
        public string RetinopathyLeftYears
        {
            get
            {
                return _retinopathyLeftYears;
            }

            // Same mapping as CataractLeftYears, applied to RetinopathyLeftStatus.
            set
            {
                _retinopathyLeftYears = value;
                if (value == null)
                {
                    RetinopathyLeftStatus = false;
                }
                else if (value == "NA")
                {
                    RetinopathyLeftStatus = null;
                }
                else
                {
                    RetinopathyLeftStatus = true;
                }
            }
        }

        /// <summary>
        /// Retinopathy right years affected
        /// </summary>
        public string RetinopathyRightYears
        {
            get
            {
                return _retinopathyRightYears;
            }

            // Same mapping as CataractLeftYears, applied to RetinopathyRightStatus.
            set
            {
                _retinopathyRightYears = value;
                if (value == null)
                {
                    RetinopathyRightStatus = false;
                }
                else if (value == "NA")
                {
                    RetinopathyRightStatus = null;
                }
                else
                {
                    RetinopathyRightStatus = true;
                }
            }
        }

        /// <summary>
        /// Retinopathy notes
        /// </summary>
        public string RetinopathyNotes { get; set; }

        /// <summary>
        /// Retinopathy family history
        /// </summary>
        public bool RetinopathyFMHX { get; set; }

        /// <summary>
        /// IOP left eye
        /// </summary>
        public string IOPLeft { get; set; }

        /// <summary>
        /// IOP right eye
        /// </summary>
        public string IOPRight { get; set; }

        /// <summary>
        /// Eop notes
        /// </summary>
        public string IOPNotes { get; set; }

        /// <summary>
        /// Wearing Glasses notes
        /// </summary>
        public string WearingGlassesNotes { get; set; }

        /// <summary>
        /// Glass Prescription Current OS Readings
        /// </summary>
        public GlassPrescription Power { get; set; }

        /// <summary>
        /// Refraction Reading entered Current OS Readings
        /// </summary>
        public GlassPrescription RefractionReadings { get; set; }

        /// <summary>
        /// Kept apart from the Power object: nothing in this class serializes Power into this
        /// string or parses it back, so the two can disagree.
        /// </summary>
        public string PowerJson { get; set; }

        /// <summary>
        /// Likewise independent of RefractionReadings.
        /// </summary>
        public string RefractionReadingsJson { get; set; }

        public string RefractionReadingsNotes { get; set; }
        public string OtherOcularSurgery { get; set; }
        public string OtherOcularSurgeryNotes { get; set; }
        /// <summary>
        /// Backing fields for the six Years properties; writing one directly skips the Status
        /// update that the property setters perform.
        /// </summary>
        private string _cataractLeftYears;
        private string _cataractRightYears;
        private string _glaucomaLeftYears;
        private string _glaucomaRightYears;
        private string _retinopathyLeftYears;
        private string _retinopathyRightYears;

        /// <summary>
        /// MemberwiseClone copies the references to Power and RefractionReadings, so the clone and
        /// the original share those prescription objects. Assigning clone.Power.OS therefore also
        /// changes the original's Power.OS, while strings and flags cannot be affected this way.
        /// </summary>
        public OcularHistoryModel Clone() =>
            (OcularHistoryModel)MemberwiseClone();
    }
}
