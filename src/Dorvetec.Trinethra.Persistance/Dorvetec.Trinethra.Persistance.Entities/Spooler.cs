/*
 * Tracks one spooled item, optionally tied to a visit and an image. Each of its three status
 * columns points at a StatusType row through its own navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class Spooler
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int SpoolerID { get; set; }
        /// <summary>
        /// VisitID has no navigation property or ForeignKey attribute, so it is stored as a plain
        /// nullable number.
        /// </summary>
        public int? VisitID { get; set; }
        public int? ImageID { get; set; }
        public int DICOM_Status { get; set; }//FK
        public int EHR_Status { get; set; }//FK
        public int DorvetecCare_Status { get; set; }//FK
        public String DCMFile_Path { get; set; }
        /// <summary>
        /// MaxLength with no size asks for the provider's largest VARCHAR.
        /// </summary>
        [Column(TypeName = "VARCHAR"), MaxLength]
        public string Details { get; set; }
        [ForeignKey("ImageID")]
        public Image BasicInfo { get; set; }//NV
        [ForeignKey("DICOM_Status")]
        public StatusType DICOMInfo { get; set; }//NV
        [ForeignKey("EHR_Status")]
        public StatusType EHRInfo { get; set; }//NV
        [ForeignKey("DorvetecCare_Status")]
        public StatusType DorvetecCareInfo { get; set; }//NV
    }    
}
