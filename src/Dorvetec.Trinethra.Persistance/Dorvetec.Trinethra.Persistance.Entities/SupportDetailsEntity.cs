/*
 * Stores a standalone support record: device ID, software version, licensing number and a
 * user-entered description, with creation and update times. It has no length caps and no
 * relations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class SupportDetailsEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int SupportDetailsID { get; set; }
        public String DeviceID { get; set; }
        public String SoftwareVersion { get; set; }
        public String LicensingNumber { get; set; }
        public String UserEnteredDescription { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }

    }
}
