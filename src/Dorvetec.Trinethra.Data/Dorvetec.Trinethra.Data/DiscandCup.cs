using System.Collections.Generic;
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Point resolves to System.Windows.Point, which has double coordinates. DiscPoints and
    /// CupPoints stay null until they are assigned.
    /// </summary>
    public class DiscandCup
    {
        /// <summary>
        /// Gets or sets the unique identifier for the DiscandCup model.
        /// </summary>
        public int DiscandCupModelID { get; set; }

        /// <summary>
        /// Gets or sets the list of points representing the disc area.
        /// </summary>
        public List<Point> DiscPoints { get; set; }

        /// <summary>
        /// Gets or sets the list of points representing the cup area.
        /// </summary>
        public List<Point> CupPoints { get; set; }

        /// <summary>
        /// Gets or sets the measurement points for the disc and cup areas.
        /// </summary>
        public string DiscandCupMessurePoints { get; set; }
    }
}
