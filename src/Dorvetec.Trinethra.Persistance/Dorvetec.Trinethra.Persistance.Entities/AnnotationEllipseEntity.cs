/*
 * EF entity storing one ellipse drawn on an image: its size, top and left position, angle and
 * center, tied to the image by ImageID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class AnnotationEllipseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AnnotationEllipseID { get; set; }

        public int ImageID { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double PositionTop { get; set; }

        public double PositionLeft { get; set; }

        public double Angle { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        /// <summary>
        /// ForeignKey names ImageID as the key behind this navigation; since ImageID is a
        /// non-nullable int, every ellipse belongs to an image.
        /// </summary>
        [ForeignKey("ImageID")]
        public Image ImageInfo { get; set; }
    }
}
