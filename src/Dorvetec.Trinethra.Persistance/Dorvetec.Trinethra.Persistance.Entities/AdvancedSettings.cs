/*
 * EF entity for one row of advanced settings: six numeric values named after image qualities, a
 * product code, and creation and update times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class AdvancedSettings
    {
        /// <summary>
        /// The database assigns the ID on insert, so a value set before saving is not used.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AdvancedSettingsID { get; set; }

        public double Glare { get; set; }

        public double Artifact { get; set; }

        public double DiskSaturation { get; set; }

        public double Uniformity { get; set; }

        public double Darkness { get; set; }

        public double Normal { get; set; }

        /// <summary>
        /// Stored as non-Unicode varchar(10); a longer code fails validation on save.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string ProductCode { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}
