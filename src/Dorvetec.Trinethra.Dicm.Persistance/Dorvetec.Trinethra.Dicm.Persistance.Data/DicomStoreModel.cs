/*
 * Settings for a DICOM link: the local AE title and port, plus the remote SCP's title, name,
 * address and port.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class DicomStoreModel
    {
        public string LoaclAET { get; set; }
        public int LocalPort { get; set; }
        public string ScpAET { get; set; }
        public string ScpName { get; set; }
        public string ScpAddress { get; set; }
        public int ScpPort { get; set; }
    }
}
