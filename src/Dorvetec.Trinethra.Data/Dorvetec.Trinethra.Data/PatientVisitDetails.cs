using System;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Patient visit details
    /// </summary>
    public class PatientVisitDetails
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        public int VisitID { get; set; }

        /// <summary>
        /// Patient visit date
        /// </summary>
        public DateTime VisitDate { get; set; }

        /// <summary>
        /// Medication suggested
        /// </summary>
        public string Medication { get; set; }

        /// <summary>
        /// Visit Imported or not
        /// </summary>
        public bool IsImported { get; set; }

        /// <summary>
        /// Patient Active or Not
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Visit Location as Account Code
        /// </summary>
        public string VisitLocation { get; set; }

        /// <summary>
        /// Patient Created Time in local time
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Patient Updated Time in local time
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// No of images the visit has
        /// </summary>
        public int NoOfImages { get; set; }

        /// <summary>
        /// Visit can be uploaded or not
        /// </summary>
        public bool AllowedToSubmit { get; set; }

        /// <summary>
        /// Report Name if any
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// Report date if any
        /// </summary>
        public DateTime? ReportGenerated { get; set; }

        /// <summary>
        /// Foreign key
        /// </summary>
        public int HistoryID { get; set; }

        /// <summary>
        /// Foreign Key
        /// </summary>
        public int PatientID { get; set; }

        /// <summary>
        /// General exam, pro, post etc
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Per-eye findings; OS is the left eye and OD the right, as in the prescription fields.
        /// </summary>
        public string OSFindings { get; set; }

        public string ODFindings { get; set; }

        public string Recommondation { get; set; }
        /// <summary>
        /// These lab values are plain ints, so an unset value reads as 0 and cannot be told apart
        /// from a real 0.
        /// </summary>
        public int HemoglobinA { get; set; }

        public int FBS { get; set; }

        public int PPBS { get; set; }

        public string Notes { get; set; }

        public string Location { get; set; }
        public string ProductName { get; set; }
        public string PMA { get; set; }

        public string POG { get; set; }
        public string Pathology { get; set; }

        public string ReferredDoctor { get; set; }

        /// <summary>
        /// Nullable, unlike the lab values, so a missing weight stays null.
        /// </summary>
        public int? CurrentWeight { get; set; }
        public string Classification { get; set; }
        public string Operator { get; set; }
        public string ReadingDoctor { get; set; }
        public string weightType { get; set; }
        public int? TimerStatus { get; set; }

        /// <summary>
        /// Symptoms
        /// </summary>
        public SymptomsModel Symptoms { get; set; }

        /// <summary>
        /// OcularHistory
        /// </summary>
        public OcularHistoryModel OcularHistory { get; set; }

        /// <summary>
        /// SystemicIllness
        /// </summary>
        public SystemicIllnessModel SystemicIllness { get; set; }

        /// <summary>
        /// Shallow copy: Symptoms, OcularHistory and SystemicIllness stay shared with the original.
        /// </summary>
        public PatientVisitDetails Clone() =>
            (PatientVisitDetails)MemberwiseClone();
    }
}
