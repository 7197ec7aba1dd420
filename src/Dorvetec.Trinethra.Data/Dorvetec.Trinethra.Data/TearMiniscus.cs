using System.Collections.Generic;
using System.Windows;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Pairs a list of WPF points with a height held as text; TearPoints starts null.
    /// </summary>
    public class TearMiniscus
    {
        public List<Point> TearPoints { get; set; }
        public string TearminiscusHeight { get; set; }
    }
}
