/*
 * Holds one visit together with its medical history entries and captured images as lists, both
 * null until assigned. Counts and flags are plain stored values.
 */
using System;
using System.Collections.Generic;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Data
{
    public class StudyVisitModel
    {
        public int VisitID { get; set; }
        public int PatientID { get; set; }
        public DateTime VisitDate { get; set; }
        public string Complaint { get; set; }
        public string Medication { get; set; }
        public bool IsImported { get; set; }

        public bool Active { get; set; }
        public string ReportName { get; set; }
        /// <summary>
        /// Not nullable, unlike PatientVisitDetails.ReportGenerated, so a visit without a report
        /// still holds a DateTime, defaulting to DateTime.MinValue.
        /// </summary>
        public DateTime ReportGenerated { get; set; }

        public string VisitLocation { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// The two pairs of counts, NoOfVisitReports/NoOfVisitImages and NoOfImages/NoOfReports,
        /// are independent, as are Active and IsActive; nothing derives one from another.
        /// </summary>
        public int NoOfVisitReports { get; set; }
        public int NoOfVisitImages { get; set; }

        public int NoOfImages { get; set; }
        public int NoOfReports { get; set; }

        public bool AllowedToSubmit { get; set; }

        public bool IsActive { get; set; }

        public List<MedicalHistoryModel> MedicalVisits { get; set; }

        public List<ImageDetails> ImagesCaptured { get; set; }

    }
}
