/*
 * Entity row holding this node's own AE title, IP address and port, together with the name, AE
 * title, IP address and port of a DICOM server and a server flag; it has no navigation properties.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class DICOMConfiguration
    {
        public int ID { get; set; }
        public string AETitle { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public bool IsDICOMServer { get; set; }
        public string DICOMServerName { get; set; }
        public string DICOMAETitle { get; set; }
        public string DICOMIPAddress { get; set; }
        public int DICOMPort { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
    }
}
