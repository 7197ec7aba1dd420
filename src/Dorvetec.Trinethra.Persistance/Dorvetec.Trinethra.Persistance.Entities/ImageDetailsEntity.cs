/*
 * EF entity holding free-text details for one image in a varchar(max) column, linked through
 * ImageID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class ImageDetailsEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int DetailsID { get; set; }

        public int ImageID { get; set; }

        [Column(TypeName = "VARCHAR"), MaxLength]
        public string Details { get; set; }

        [ForeignKey("ImageID")]
        public Image ImageInfo { get; set; }
    }
}
