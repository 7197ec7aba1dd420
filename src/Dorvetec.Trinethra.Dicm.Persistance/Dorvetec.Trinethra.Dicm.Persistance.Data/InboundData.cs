/*
 * Flat holder for one inbox entry: the patient's MRN and name, the visit time, left and right
 * diagnosis text, comments, doctor, pathology, classification, priority, status, rejection reason
 * and report link.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class InboundData
    {
        public string InboxMrn { get; set; }
        public string InboxPatientName { get; set; }
        /// <summary>
        /// This is kept as a string, so no date parsing or format is applied here.
        /// </summary>
        public string InboxVisitdatetime { get; set; }
        public string InboxDiagnosisDataRight { get; set; }
        public string InboxDiagnosisDataLeft { get; set; }
        public string InboxComments { get; set; }
        public string InboxDoctorName { get; set; }
        public string Patient_Pathology { get; set; }
        public string Patient_Classification { get; set; }
        public string Visit_Priority { get; set; }
        public string Status { get; set; }
        public string RejectedReason { get; set; }
        public string ReportURL { get; set; }
    }
}
