/*
 * Records one marked region on an image. PointXY holds the position as text of at most 30
 * characters, Height and Width are integers, and ImageID is a required link to Image through
 * ImageInfo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class PupilInformationEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PupilInformationID{ get; set; }

        public int ImageID { get; set; }//FK

        [Column(TypeName = "VARCHAR"), StringLength(30)]
        public string PointXY{ get; set; }
        public int Height{ get; set; }
        public int Width{ get; set; }
        public double OpacityPercentage { get; set; }
        
        [ForeignKey("ImageID")]
        public Image ImageInfo {  get; set; }//Nav Property
        
    }
}
