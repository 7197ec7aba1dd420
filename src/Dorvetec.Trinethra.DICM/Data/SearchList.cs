/*
 * Plain holder for search criteria; none of its settable fields are validated.
 */
namespace Dorvetec.Trinethra.DICM.Data
{
    using Dicom;
    using System.CodeDom;

    public class SearchList
    {
        public string PatientName { get; set; }
        public string PatientId { get; set; }
        /// <summary>
        /// The scheduled time is held as a date range, not as a single value.
        /// </summary>
        public DicomDateRange ScheduledDateTime { get; set; }
        public string Modality { get; set; }
        public string AccessionNumber { get; set; }
    }
}
