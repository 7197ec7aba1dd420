namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// PatientID and VisitDateTime are strings here, unlike the int and DateTime used by the visit
    /// models.
    /// </summary>
    public class SpoolerImageDetails
    {

        /// <summary>
        /// MRN
        /// </summary>
        public string MRN { get; set; }

        /// <summary>
        /// Patient ID
        /// </summary>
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

        /// <summary>
        /// VisitLocation As Account Code
        /// </summary>
        public string VisitLocation { get; set; }
        /// <summary>
        /// Image as Fundus Or Anterior
        /// </summary>
        public string ImageType { get; set; }
        /// <summary>
        /// RE or LE
        /// </summary>
        public string Laterality { get; set; }
        /// <summary>
        /// Kept as a string, so no date parsing or validation happens in this type.
        /// </summary>
        public string FhTeleVisitDate { get; set; }

    }
}
