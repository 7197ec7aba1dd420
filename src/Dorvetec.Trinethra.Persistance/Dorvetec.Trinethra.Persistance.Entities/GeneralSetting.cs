/*
 * Holds one settings row with language and date format codes as VARCHAR of at most 20 characters,
 * an IsLogin flag and a key the database generates.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class GeneralSetting
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int GeneralSettingsID { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(20)]
        public string Language { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(20)]
        public string DateFormat { get; set; }
        public bool IsLogin { get; set; }
    }
}
