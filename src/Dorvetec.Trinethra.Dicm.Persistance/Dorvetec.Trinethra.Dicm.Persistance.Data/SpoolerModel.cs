/*
 * Two data types for spooled items. SpoolerModel tracks one entry by its id, optional visit and
 * image ids, a DICOM file path and three UploadStatusType values, one for each destination.
 * SpoolerImageDetails carries the patient, visit, study, series and image text attached through
 * Details, with all of it stored as strings.
 */
using Dorvetec.Trinethra.Dicm.Util;

namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class SpoolerImageDetails
    {
        public string MRN { get; set; }
        public string PatientID { get; set; }
        public string FullName { get; set; }
        public string VisitDateTime { get; set; }
        public string DhpUserName { get; set; }
        public string DCMFilePath { get; set; }
        public string AccessionNumber { get; set; }
        public string StudyID { get; set; }
        public string StudyDescription { get; set; }
        public string SeriesID { get; set; }
        public string SopInstanceID { get; set; }
        public string VisitLocation { get; set; }
        public string ImageType { get; set; }
        public string Laterality { get; set; }
        public string FhTeleVisitDate { get; set; }
    }
    public class SpoolerModel
    {
        public int SpoolerID { get; set; }
        public int? VisitID { get; set; }
        public int? ImageID { get; set; }
        /// <summary>
        /// The three status fields are independent, so a single entry can hold a different state
        /// for each target.
        /// </summary>
        public UploadStatusType DICOM_Status { get; set; }
        public UploadStatusType EHR_Status { get; set; }
        public UploadStatusType DorvetecCare_Status { get; set; }
        public string DCMFile_Path { get; set; }
        public SpoolerImageDetails Details { get; set; }

    }

}
