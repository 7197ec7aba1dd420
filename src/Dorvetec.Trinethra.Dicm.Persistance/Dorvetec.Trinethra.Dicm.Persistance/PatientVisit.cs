/*
 * Entity for one patient visit, holding findings, recommendation, report name and time, and
 * further clinical and staffing fields. It links to its images, its patient and its worklist
 * entries.
 */
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class PatientVisit
    {
        /// <summary>
        /// Images and WorklistDetailsEntities start empty, so a new visit can take child rows
        /// before saving.
        /// </summary>
        public PatientVisit()
        {
            this.Images = new HashSet<Image>();
            this.WorklistDetailsEntities = new HashSet<WorklistDetailsEntity>();
        }

        public int VisitID { get; set; }
        public int PatientID { get; set; }
        public System.DateTime VisitDate { get; set; }
        public string Complaint { get; set; }
        public string Medication { get; set; }
        public bool IsImported { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// GetVisitNotes returns OSFindings as LeftFindings and ODFindings as RightFindings.
        /// </summary>
        public string OSFindings { get; set; }
        public string ODFindings { get; set; }
        public string Recommondation { get; set; }
        /// <summary>
        /// GetAllVisitsByPatient returns this column, once for each visit of a patient.
        /// </summary>
        public string VisitLocation { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
        /// <summary>
        /// UpdateDhpReportPathToVisit sets ReportName and ReportGenerated together: the path goes
        /// here and the local time goes into ReportGenerated. ReportGenerated stays null until that
        /// happens.
        /// </summary>
        public string ReportName { get; set; }
        public Nullable<System.DateTime> ReportGenerated { get; set; }
        public string Location { get; set; }
        public string Notes { get; set; }
        public string ProductName { get; set; }
        public string POG { get; set; }
        public string PMA { get; set; }
        public string Pathology { get; set; }
        public string ReferredDoctor { get; set; }
        public Nullable<int> CurrentWeight { get; set; }
        public string Classification { get; set; }
        public string Operator { get; set; }
        public string ReadingDoctor { get; set; }
        public Nullable<int> TimerStatus { get; set; }
        public Nullable<System.DateTime> FAStartTime { get; set; }

        public virtual ICollection<Image> Images { get; set; }
        public virtual Patient Patient { get; set; }
        public virtual ICollection<WorklistDetailsEntity> WorklistDetailsEntities { get; set; }
    }
}
