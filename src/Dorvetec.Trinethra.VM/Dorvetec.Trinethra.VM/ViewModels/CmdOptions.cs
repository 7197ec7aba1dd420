using CommandLine;

namespace Dorvetec.Trinethra.VM.ViewModels
{
    /// <summary>
    /// Command line of the program started by an EMR (OEM mode): the patient and visit to open.
    /// </summary>
    public class CmdOptions
    {
        [Option("PatientId")]
        public string PatientId { get; set; }

        [Option("Visitid")]
        public string Visitid { get; set; }
    }
}
