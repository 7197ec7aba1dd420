/*
 * Notes from one visit, keyed by patient and visit id: the visit date, left and right findings,
 * recommendations and chief complaints.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class VisitNotes
    {
        public int PatientID { get; set; }
        public int VisitID { get; set; }
        public DateTime VisitDate { get; set; }
        public string LeftFindings { get; set; }
        public string RightFindings { get; set; }
        public string Recommendations { get; set; }
        public string ChiefComplaints { get; set; }
    }
}
