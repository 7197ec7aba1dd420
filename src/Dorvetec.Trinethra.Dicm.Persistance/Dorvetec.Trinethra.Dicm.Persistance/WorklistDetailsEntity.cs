/*
 * Entity linking a patient and one of that patient's visits to worklist identifiers: accession
 * number, study id and study description.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class WorklistDetailsEntity
    {
        public int WorklistID { get; set; }
        public int PatientID { get; set; }
        public int VisitID { get; set; }
        public string AccessionNumber { get; set; }
        public string StudyID { get; set; }
        public string StudyDescription { get; set; }
    
        public virtual Patient Patient { get; set; }
        public virtual PatientVisit PatientVisit { get; set; }
    }
}
