/*
 * Groups patient, visit and image ids with a position, an array of points and a Rectangle, mixing
 * public fields with properties.
 */
using System.Drawing;
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    public class LesionInfo
    {

        public int lesionInforamtionID;
        public int PatientId { get; set; }
        public int VisitId { get; set; }
        public int ImageId { get; set; }
        public int ImageID;
        /// <summary>
        /// Fully qualified because both System.Drawing and System.Windows, imported above, define
        /// Point.
        /// </summary>
        public System.Windows.Point mousePosition;
        public System.Drawing.Point[] listofPoints;
        public Rectangle boundary;
    }
}
