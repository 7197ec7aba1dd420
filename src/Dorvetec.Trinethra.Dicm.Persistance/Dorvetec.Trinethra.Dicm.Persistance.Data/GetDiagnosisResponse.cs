/*
 * Shape of a diagnosis reply: a status, error code and message at the top level, with the
 * diagnosis itself held in the nested Data class.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class GetDiagnosisResponse
    {
        public string status { get; set; }
        public int errorCode { get; set; }
        public string message { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null until something assigns it.
        /// </summary>
        public Data data { get; set; }

        public class Data
        {
            public string findingsLeft { get; set; }
            public string findingsRight { get; set; }
            public string doctorName { get; set; }
            public string caseStatus { get; set; }
            public string comments { get; set; }
            public string rejectedReason { get; set; }
            public string reportURL { get; set; }
        }
    }
}
