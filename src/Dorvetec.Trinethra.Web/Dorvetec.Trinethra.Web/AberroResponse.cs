/*
 * Shapes the JSON read back from the aberro/getreadings endpoint: a message, a status and a
 * RefractionInfo whose seven readings are all kept as strings, bound by Json.NET from the reply by
 * property name.
 */
namespace Dorvetec.Trinethra.Web
{
    public class AberroResponse
    {
        public string message { get; set; }
        public RefractionInfo RefractionInfo { get; set; }
        public string status { get; set; }
    }

    public class RefractionInfo
    {
        public string LAX { get; set; }
        public string LCYL { get; set; }
        public string LSPH { get; set; }
        public string PD { get; set; }
        public string RAX { get; set; }
        public string RCYL { get; set; }
        public string RSPH { get; set; }
    }
}
