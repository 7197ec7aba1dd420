/*
 * Keeps imaging options in one row: output format, preview and gain values, feature toggles, a
 * video duration and creation and update times. No relationships are declared, so the row stands
 * alone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class ImagingSetting
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ImagingSettingssID { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(10)]
        public string ImageFormat { get; set; }
        public int ImagePreview { get; set; }
        public bool LateralityDetection { get; set; }
        public bool PosteriorIRImages { get; set; }
        public bool AnteriorIRImages { get; set; }
        public bool DiscMarking { get; set; }
        public bool PupilMarking { get; set; }
        public int AutoGain { get; set; }
        public bool AiGradingEnabled { get; set; }
        public int LLIVideoDuration { get; set; }
        /// <summary>
        /// General is VARCHAR with no size given to MaxLength, so it can hold text up to the
        /// store's largest length.
        /// </summary>
        [Column(TypeName = "VARCHAR")]
        [MaxLength]
        public string General { get; set; }
       
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
       
    }
}
