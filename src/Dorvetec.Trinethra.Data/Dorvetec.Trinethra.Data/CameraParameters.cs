namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Camera parameters of one imaging preset (standard fundus or FA).
    /// </summary>
    public class Parameters
    {
        public double Exposure { get; set; }
        public double AnalogGain { get; set; }
        public double DigitalGain { get; set; }
        public double RedGain { get; set; }
        public double GreenGain { get; set; }
        public double BlueGain { get; set; }
        public double Gamma { get; set; }
        public double Percentile { get; set; }
        public double Target { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Settings of the device's assembly, part of the imager settings.
    /// </summary>
    public class AssemblySettings
    {
    }
}
