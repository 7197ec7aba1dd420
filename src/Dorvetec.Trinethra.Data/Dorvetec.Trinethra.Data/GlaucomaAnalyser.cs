using System.Collections.Generic;
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// A result record for glaucoma analysis. It uses the same System.Windows.Point type as
    /// DiscandCup. All numeric members are doubles that default to 0, so an analysis that never
    /// filled a value looks the same as one that measured 0. PointsCup and PointsDisc stay null
    /// until set. Nothing here computes Hcdr, Vcdr or cdrArea from the areas or axes; each ratio
    /// holds whatever value was assigned to it.
    /// </summary>
    public class GlaucomaAnalyser
    {
        /// <summary>
        /// Gets or sets the status of the analysis.
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// Gets or sets the message associated with the analysis.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// Gets or sets the disc area.
        /// </summary>
        public double discArea { get; set; }

        /// <summary>
        /// Gets or sets the cup area.
        /// </summary>
        public double cupArea { get; set; }

        /// <summary>
        /// Gets or sets the maximum rim width.
        /// </summary>
        public double maxRimWidth { get; set; }

        /// <summary>
        /// Gets or sets the minimum rim width.
        /// </summary>
        public double minRimWidth { get; set; }

        /// <summary>
        /// Gets or sets the nasal values of IST+NRR.
        /// </summary>
        public double nasal { get; set; }

        /// <summary>
        /// Gets or sets the temporal values of IST+NRR.
        /// </summary>
        public double temporal { get; set; }

        /// <summary>
        /// Gets or sets the inferior values of IST+NRR.
        /// </summary>
        public double inferior { get; set; }

        /// <summary>
        /// Gets or sets the superior values of IST+NRR.
        /// </summary>
        public double superior { get; set; }

        /// <summary>
        /// Gets or sets the center X coordinate of the optic disc.
        /// </summary>
        public double odCenterX { get; set; }

        /// <summary>
        /// Gets or sets the center Y coordinate of the optic disc.
        /// </summary>
        public double odCenterY { get; set; }

        /// <summary>
        /// Gets or sets the major axis length of the optic disc.
        /// </summary>
        public double odMajor { get; set; }

        /// <summary>
        /// Gets or sets the minor axis length of the optic disc.
        /// </summary>
        public double odMinor { get; set; }

        /// <summary>
        /// Gets or sets the score of the analysis.
        /// </summary>
        public double score { get; set; }

        /// <summary>
        /// Gets or sets the horizontal cup-to-disc ratio (CDR).
        /// </summary>
        public double Hcdr { get; set; }

        /// <summary>
        /// Gets or sets the vertical cup-to-disc ratio (CDR).
        /// </summary>
        public double Vcdr { get; set; }

        /// <summary>
        /// Gets or sets the area cup-to-disc ratio (CDR).
        /// </summary>
        public double cdrArea { get; set; }

        /// <summary>
        /// Gets or sets the center X coordinate of the cup.
        /// </summary>
        public double cupCenterX { get; set; }

        /// <summary>
        /// Gets or sets the center Y coordinate of the cup.
        /// </summary>
        public double cupCenterY { get; set; }

        /// <summary>
        /// Gets or sets the radius of the cup.
        /// </summary>
        public double cupRadius { get; set; }

        /// <summary>
        /// Gets or sets the image path of the CDR.
        /// </summary>
        public string CDRImage { get; set; }

        /// <summary>
        /// Gets or sets the list of points representing the cup area.
        /// </summary>
        public List<Point> PointsCup { get; set; }

        /// <summary>
        /// Gets or sets the list of points representing the disc area.
        /// </summary>
        public List<Point> PointsDisc { get; set; }
    }
}
