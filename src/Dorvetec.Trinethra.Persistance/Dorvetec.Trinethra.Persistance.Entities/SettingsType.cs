/*
 * Defines a named settings category keyed by an identity SettingsTypeID. SettingsValue rows
 * reference it, so a type must exist before any value that uses it can be saved.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class SettingsType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int SettingsTypeID { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public String SettingDescription { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public String CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
