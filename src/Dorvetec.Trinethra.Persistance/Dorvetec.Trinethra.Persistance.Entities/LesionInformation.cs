/*
 * Records lesion marking data for one image as strings for mouse position, point list and
 * boundary, linked to Image by ImageID, and the strings use the provider's default mapping with no
 * length set here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class LesionInformationEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int LesionInformationEntityID { get; set; }
        public int ImageID { get; set; }
        public string MousePosition { get; set; }
        public string ListofPoints { get; set; }
        public string Boundary { get; set; }
        [ForeignKey("ImageID")]
        public Image ImageInfo { get; set; }
    }
}
