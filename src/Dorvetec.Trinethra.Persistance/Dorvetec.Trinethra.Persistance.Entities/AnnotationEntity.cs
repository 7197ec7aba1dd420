/*
 * EF entity for one text note on an image, placed by X and Y offsets named as percentages and tied
 * to the image by ImageID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class AnnotationEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AnnotationID { get; set; }

        public int ImageID { get; set; }

        /// <summary>
        /// varchar(500): longer text fails validation on save.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string AnnotationText { get; set; }

        public double Offset_X_Percentage { get; set; }

        public double Offset_Y_Percentage { get; set; }

        [ForeignKey("ImageID")]
        public Image ImageInfo { get; set; }
    }
}
