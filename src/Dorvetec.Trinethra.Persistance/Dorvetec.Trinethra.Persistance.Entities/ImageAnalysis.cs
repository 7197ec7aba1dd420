/*
 * Stores an analysis result for an image, linked through ImageID. Result is VARCHAR and its
 * MaxLength has no size, so it takes the largest length the store allows, while AnalysisType is a
 * plain integer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class ImageAnalysis
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AnalysisID { get; set; }
        public int ImageID { get; set; }
        [Column(TypeName = "VARCHAR")]
        [MaxLength]
        public string Result { get; set; }

        public int AnalysisType { get; set; }

        [ForeignKey("ImageID")]
        public Image ImageInfo { get; set; }
    }
}
