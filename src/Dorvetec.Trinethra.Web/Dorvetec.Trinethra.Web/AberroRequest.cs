/*
 * Carries a file path as the request object passed to CallAberroAnalysis.
 */
namespace Dorvetec.Trinethra.Web
{
    public class AberroRequest
    {
        public string file { get; set; }
    }
}
