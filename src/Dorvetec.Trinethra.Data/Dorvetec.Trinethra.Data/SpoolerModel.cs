using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// The three upload statuses are tracked independently per destination; one finishing says
    /// nothing of the others.
    /// </summary>
    public class SpoolerModel
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        public int SpoolerID { get; set; }
        /// <summary>
        /// Foreign Key
        /// </summary>
        public int? VisitID { get; set; }
        /// <summary>
        /// Foreign Key
        /// </summary>
        public int? ImageID { get; set; }

        /// <summary>
        /// 0: Pending 1: Initializing 2: ReUploading 3: Completed
        /// </summary>
        public UploadStatusType DICOM_Status { get; set; }
        /// <summary>
        /// 0: Pending 1: Initializing 2: ReUploading 3: Completed
        /// </summary>
        public UploadStatusType EHR_Status { get; set; }
        /// <summary>
        /// 0: Pending 1: Initializing 2: ReUploading 3: Completed
        /// </summary>
        public UploadStatusType DorvetecCare_Status { get; set; }
        /// <summary>
        /// VisitID and ImageID above are nullable, so a spooler entry need not point at either.
        /// </summary>
        public string DCMFile_Path { get; set; }
        public SpoolerImageDetails Details { get; set; }
        public bool DhpReuploadEnable { get; set; }
        public bool DicomReuploadEnable { get; set; }

        /// <summary>
        /// Shallow copy: Details is the same SpoolerImageDetails instance in the clone.
        /// </summary>
        public SpoolerModel Clone() =>
           (SpoolerModel)MemberwiseClone();
    }
}
