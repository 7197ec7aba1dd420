/*
 * Holds glaucoma measurements already stored as strings and derives display text for the area and
 * rim-width values by appending a unit. Each of the four derived read-only properties returns null
 * when its source is the empty string, so an empty value never shows as a bare unit.
 */
namespace Dorvetec.Trinethra.Data
{
    public class GlaucomaFeatures
    {
        public string VerticalCDRRatio { get; set; }
        public string AreaCDRRatio { get; set; }
        public string OpticDiscArea { get; set; }
        public string CupArea { get; set; }
        public string MinRIMWidth { get; set; }
        public string MaxRIMWidth { get; set; }
        public string Superior { get; set; }
        public string Inferior { get; set; }
        public string Nasal { get; set; }
        public string Temporal { get; set; }
        /// <summary>
        /// Appends two spaces and mm² to OpticDiscArea, so "2.1" becomes "2.1  mm²"; an empty
        /// string gives null.
        /// </summary>
        public string OpticDiscAreaWithMM
        {
            get
            {
                if (OpticDiscArea != "")
                    return OpticDiscArea + "  mm²";
                else
                    return null;
            }
        }
        /// <summary>
        /// Same rule as the disc area, applied to CupArea.
        /// </summary>
        public string OpticCupAreaWithMM
        {
            get
            {
                if (CupArea != "")
                    return CupArea + "  mm²";
                else
                    return null;
            }
        }
        /// <summary>
        /// Rim widths take the linear unit mm instead of mm², so "0.3" becomes "0.3  mm".
        /// </summary>
        public string MinRIMWidthWithMM
        {
            get
            {
                if (MinRIMWidth != "")
                    return MinRIMWidth + "  mm";
                else
                    return null;
            }
        }
        public string MaxRIMWidthWithMM
        {
            get
            {
                if (MaxRIMWidth != "")
                    return MaxRIMWidth + "  mm";
                else
                    return null;
            }
        }
    }
}
