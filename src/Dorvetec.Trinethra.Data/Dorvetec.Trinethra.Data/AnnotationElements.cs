/*
 * Two plain data holders with the same shape: an ellipse or arrow annotation on one image of a
 * patient's visit, placed by top and left position, width, height, rotation angle and center
 * point. Nothing in them ties the center to the position and size; each value is kept exactly as
 * set.
 */
namespace Dorvetec.Trinethra.Data
{
    public class EllipseAnnotationElements
    {
        public int EllipseID { get; set; }
        public int PatientId { get; set; }
        public int VisitId { get; set; }
        public int ImageId { get; set; }
        public double PositionTop { get; set; }
        public double PositionLeft { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class ArrowAnnotationElements
    {
        public int ArrowID { get; set; }
        public int PatientId { get; set; }
        public int VisitId { get; set; }
        public int ImageId { get; set; }
        public double PositionTop { get; set; }
        public double PositionLeft { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }
}
