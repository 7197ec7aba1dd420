/*
 * EF entity holding one status text for a device, up to 1000 varchar characters, linked to its
 * Device by DeviceID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class DeviceHealthEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int DeviceHealthID { get; set; }

        public int DeviceID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(1000)]
        public string Status { get; set; }

        [ForeignKey("DeviceID")]
        public Device DeviceInfo { get; set; }
    }
}
