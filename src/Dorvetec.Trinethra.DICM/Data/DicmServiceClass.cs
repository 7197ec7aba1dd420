namespace Dorvetec.Trinethra.DICM.Data
{
    /// <summary>
    /// A DICOM node: its application entity title, host and port.
    /// </summary>
    public class DicmServiceClass
    {
        public string AET { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }
    }
}
