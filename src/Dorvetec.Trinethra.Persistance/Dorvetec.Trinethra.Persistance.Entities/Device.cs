/*
 * EF entity for one device: its number, the BomVersion and DmrVersion strings, and creation and
 * update times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class Device
    {
        /// <summary>
        /// Database-assigned identity; DeviceHealthEntity rows point at it through DeviceID.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int DeviceID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string DeviceNumber { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string BomVersion { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string DmrVersion { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}
