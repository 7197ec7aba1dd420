namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing annotation information.
    /// </summary>
    public class AnnotationInfo
    {
        /// <summary>
        /// Gets or sets the unique identifier for the annotation.
        /// </summary>
        public int AnnotationID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the image.
        /// </summary>
        public int ImageID { get; set; }

        /// <summary>
        /// Gets or sets the text of the annotation.
        /// </summary>
        public string AnnotationText { get; set; }

        /// <summary>
        /// Gets or sets the horizontal offset as a percentage.
        /// </summary>
        public double Offset_X_Percentage { get; set; }

        /// <summary>
        /// Gets or sets the vertical offset as a percentage.
        /// </summary>
        public double Offset_Y_Percentage { get; set; }
    }
}
