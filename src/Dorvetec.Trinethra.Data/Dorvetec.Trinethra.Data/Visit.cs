/*
 * Summarises one patient visit: its ids, date, image and report counts, and folder path. No value
 * is checked.
 */
using System;

namespace Dorvetec.Trinethra.Data
{
    public class Visit
    {
        public int PatientID { get; set; }
        public int VisitID { get; set; }
        public DateTime VisitDate { get; set; }
        public int ImageCount { get; set; }
        public int ReportCount { get; set; }
        public string FolderPath { get; set; }
    }
}
