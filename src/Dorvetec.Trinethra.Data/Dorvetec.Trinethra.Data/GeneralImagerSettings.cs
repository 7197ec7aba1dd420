/*
 * Holds a single integer RGBSettings value for the imager.
 */
namespace Dorvetec.Trinethra.Data
{
    public class GeneralImagerSettings
    {
        public int RGBSettings { get; set; }
    }
}
