/*
 * Describes one captured image or video belonging to a patient visit, with its file paths, capture
 * options, display adjustments, thumbnail bytes and status flags. VisitID is tied to PatientVisit
 * through VisitInfo. DeviceID, ImageToolID and OriginalImageID are plain integer columns with no
 * navigation declared here. The analysis, lesion and disc-and-cup entities refer to this row by
 * ImageID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class Image
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ImageID { get; set; }
        public int VisitID { get; set; }
        /// <summary>
        /// Enum-typed properties are stored as their underlying numbers, so renumbering ImageTypes,
        /// CaptureModes or ImageAllignmentModes would change the meaning of rows already saved.
        /// </summary>
        public ImageTypes ImageType { get; set; }
        public CaptureModes ImageCaptureMode { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(100)]
        public string LocationDetails { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string ImagePath { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(500)]
        public string VideoPath { get; set; }
        public bool IsVideo { get; set; }
        public bool IsVideoExtracted { get; set; }
        public bool IsImported { get; set; }
        public int DeviceID { get; set; }
        public int ImageToolID { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string Laterality { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public bool IsAddinReport { get; set; }
        public int Sharpness { get; set; }
        /// <summary>
        /// The thumbnail is kept as raw bytes in the row itself, separate from the files named by
        /// ImagePath and VideoPath.
        /// </summary>
        public byte[] ThumbNail { get; set; }
        public bool IsDeleted   { get; set; }
        public bool IsEdited { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(2)]
        public string ImageResolution { get; set; }
        public bool IsIR { get; set; }
        public int EnhanceLevel { get; set; }
        public int MaskXPos { get; set; }
        public int MaskYPos { get; set; }
        /// <summary>
        /// Both nullable ints let a row carry no edit type and no source image, and OriginalImageID
        /// has no ForeignKey, so the database does not enforce it as a link.
        /// </summary>
        public int? ImageEditType { get; set; }
        public int? OriginalImageID { get; set; }

        [ForeignKey("VisitID")]
        public PatientVisit VisitInfo { get; set; }
        public ImageAllignmentModes FocusRegion { get; set; }

    }
}
