/*
 * Entity for one captured image or video of a visit: file paths, capture settings, display
 * adjustments, a thumbnail and several flags. Each image belongs to one PatientVisit through
 * VisitID and can have many Spooler rows.
 */
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class Image
    {
        /// <summary>
        /// Spoolers starts as an empty HashSet, so code can add spooler rows to a new Image without
        /// a null check.
        /// </summary>
        public Image()
        {
            this.Spoolers = new HashSet<Spooler>();
        }

        public int ImageID { get; set; }
        public int VisitID { get; set; }
        public int ImageType { get; set; }
        public int ImageCaptureMode { get; set; }
        public string LocationDetails { get; set; }
        public string ImagePath { get; set; }
        public string VideoPath { get; set; }
        public bool IsVideo { get; set; }
        public bool IsVideoExtracted { get; set; }
        public bool IsImported { get; set; }
        public int DeviceID { get; set; }
        public int ImageToolID { get; set; }
        public string Laterality { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public bool IsAddinReport { get; set; }
        public int Sharpness { get; set; }
        /// <summary>
        /// The thumbnail bytes sit in the row itself, so loading whole Image entities also loads
        /// this data unless a query projects it away.
        /// </summary>
        public byte[] ThumbNail { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsEdited { get; set; }
        public int FocusRegion { get; set; }
        public string ImageResolution { get; set; }
        public bool IsIR { get; set; }
        public int EnhanceLevel { get; set; }
        public int MaskXPos { get; set; }
        public int MaskYPos { get; set; }
    
        public virtual PatientVisit PatientVisit { get; set; }
        public virtual ICollection<Spooler> Spoolers { get; set; }
    }
}
