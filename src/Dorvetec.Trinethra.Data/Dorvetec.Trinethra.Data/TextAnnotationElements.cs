namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Places a text annotation on an image, keyed by patient, visit and image ids, with position,
    /// size and rotation angle. The centre point is stored separately, and nothing here keeps it
    /// consistent with the top and left values.
    /// </summary>
    public class TextAnnotationElements
    {
        public int PatientId { get; set; }
        public int VisitId { get; set; }
        public int ImageId { get; set; }
        public int TextID { get; set; }
        public string Text { get; set; }
        public double PositionTop { get; set; }
        public double PositionLeft { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Angle { get; set; }

        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }
}
