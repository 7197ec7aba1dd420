/*
 * Keeps the disc and cup point sets and the measurement values for one image as strings, linked to
 * Image through ImageID. These strings carry no length or type attribute, so the provider's
 * default string mapping applies.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class DiscandCupInformationEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int DiscandCupInformationEntityID { get; set; }
        public int ImageID { get; set; }
        public string DiscPoints { get; set; }
        public string CupPoints { get; set; }
        public string MeasurementValues { get; set; }
        [ForeignKey("ImageID")]
        public Image ImageInfo { get; set; }
    }
}
