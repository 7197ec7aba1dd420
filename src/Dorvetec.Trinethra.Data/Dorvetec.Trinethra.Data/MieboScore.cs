/*
 * Holds two Point lists, an integer score and four doubles as plain properties; thickness_ratio is
 * stored as given, never computed from gland_thickness and gap_thickness.
 */
using System.Collections.Generic;
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    public class MieboScore
    {
        public List<Point> PointsEyelid { get; set; }
        public List<Point> PointsContour { get; set; }
        public double atropy_percentage { get; set; }
        public int meiboscore { get; set; }
        public double gland_thickness { get; set; }
        public double gap_thickness { get; set; }
        public double thickness_ratio { get; set; }
    }
}
