/*
 * Holds the capture parameters that ImageDetails carries for an image: numeric exposure, gain and
 * gamma values, separate red, green and blue digital gains, and a string timestamp.
 */
namespace Dorvetec.Trinethra.Data
{
    public class ImageDetailsExtended
    {
        public double Exposure { get; set; }

        public double AnalogGain { get; set; }

        public double DigitalGain { get; set; }

        public double Gamma { get; set; }

        public double DigitalRedGain { get; set; }

        public double DigitalGreenGain { get; set; }

        public double DigitalBlueGain { get; set; }

        public string TimeStamp { get; set; }
    }
}
