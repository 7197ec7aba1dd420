/*
 * Stores one value under a SettingsType. SettingsTypeID is a required foreign key resolved through
 * SettingsTypeIDFK. Both the description and the text are VARCHAR(50), so longer values exceed the
 * column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class SettingsValue
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int SettingsID { get; set; }
        /// <summary>
        /// Non-nullable, so every value must belong to an existing type.
        /// </summary>
        public int SettingsTypeID { get; set; }//FK
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public String SettingValueDescription { get; set; }//for Description
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public String SettingValueText { get; set; }
        [ForeignKey("SettingsTypeID")]
        public SettingsType SettingsTypeIDFK { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public String CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
