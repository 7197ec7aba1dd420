/*
 * Holds a print preset's bytes with its red, green, blue and brightness values.
 */
namespace Dorvetec.Trinethra.VM.ViewModels.Reports
{
    public class PrintSettingsData
    {
        public byte[] Preset { get; set; }

        public int RedValue { get; set; }

        public int GreenValue { get; set; }

        public int BlueValue { get; set; }

        public int Brightness { get; set; }
    }
}
