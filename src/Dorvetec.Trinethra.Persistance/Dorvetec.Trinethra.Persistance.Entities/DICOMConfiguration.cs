/*
 * EF entity for DICOM network settings: the local node's AE title, IP address and port, a second
 * set of the same three plus a name for a DICOM server, and a flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class DICOMConfiguration
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string AETitle { get; set; }

        /// <summary>
        /// The IP address is kept as text of up to 50 characters, so even a full IPv6 address fits.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string IPAddress { get; set; }

        public int Port { get; set; }

        public bool IsDICOMServer { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string DICOMServerName { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string DICOMAETitle { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string DICOMIPAddress { get; set; }

        public int DICOMPort { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}
