/*
 * Links a patient visit to study details: accession number, study id and description, all kept as
 * strings.
 */
namespace Dorvetec.Trinethra.Data
{
    public class WorklistDetailsModel
    {
        public int PatientID { get; set; }
        public int VisitID { get; set; }
        public string AccessionNumber { get; set; }
        public string StudyID { get; set; }
        public string StudyDescription { get; set; }
    }
}
