/*
 * Holds lipid layer results, including grade, group, blink measures and the path of the image
 * used, all kept as strings.
 */
namespace Dorvetec.Trinethra.Data
{
    public class LipidLayerInterferometry
    {
        public string Grade { get; set; }
        public string Group { get; set; }
        public string ImageTimeStamp { get; set; }
        public string AverageInterBlinkDuration { get; set; }
        public string BlinkFrequency { get; set; }
        public string ImageUsedPath { get; set; }
    }
}
