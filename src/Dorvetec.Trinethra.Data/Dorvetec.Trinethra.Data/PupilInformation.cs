/*
 * Holds an ID, a System.Windows.Point position, integer Height and Width, and a double
 * OpacityPercentage; nothing is derived or validated.
 */
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    public class PupilInformation
    {
        /// <summary>
        /// UID
        /// </summary>
        public int PupilInformationID { get; set; }
        public Point PointXY { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public double OpacityPercentage { get; set; }
    }
}
