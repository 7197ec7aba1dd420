/*
 * Stores a standalone set of print adjustments: an IsLock flag plus integer red, green, blue and
 * brightness values, with no range limits and no relation to another entity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class PrintSetting
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PrintID { get; set; }
        public bool IsLock { get; set; }
        public int RedValue { get; set; }
        public int GreenValue { get; set; }
        public int BlueValue { get; set; }
        public int Brightness { get; set; }
    }

}
