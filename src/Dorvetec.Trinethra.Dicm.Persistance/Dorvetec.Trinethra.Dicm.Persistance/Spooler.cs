/*
 * Queue row that ties an optional visit and image to a DCM file path, three integer status
 * columns, and a Details JSON text that DbManager writes and reads as SpoolerImageDetails.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class Spooler
    {
        public int SpoolerID { get; set; }
        public Nullable<int> VisitID { get; set; }
        public Nullable<int> ImageID { get; set; }
        public int DICOM_Status { get; set; }
        public int EHR_Status { get; set; }
        public int DorvetecCare_Status { get; set; }
        public string DCMFile_Path { get; set; }
        public string Details { get; set; }
    
        public virtual Image Image { get; set; }
        /// <summary>
        /// Three separate StatusType relations, matched on the other side by StatusType.Spoolers,
        /// Spoolers1 and Spoolers2.
        /// </summary>
        public virtual StatusType StatusType { get; set; }
        public virtual StatusType StatusType1 { get; set; }
        public virtual StatusType StatusType2 { get; set; }
    }
}
