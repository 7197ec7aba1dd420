/*
 * Checks that texts come from the English table even after German is requested, that a looked-up
 * format string takes its arguments, and that an unknown key comes back unchanged. The second test
 * loads a capture mask from a pack URI and expects a 2048 by 1536 bitmap whose centre pixel has
 * full red and whose corner pixel has none.
 */
using System.Drawing;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Util;
using Xunit;

namespace Trinethra.Tests.Resources
{
    public class LocalizerTests
    {
        [Fact]
        public void TextsComeFromTheEnglishTableWhateverTheCulture()
        {
            Localizer.SetLanguage("de-DE");
            Assert.Equal("en", Localizer.Language);
            Assert.Equal("Yes", Localizer.GetText("YES"));
            Assert.Equal("The licence for DF expires in 5 days.", string.Format(Localizer.GetText("LICENSE_EXPIRATION_MESSAGE"), "DF", 5));
            Assert.Equal("NO_SUCH_KEY", Localizer.GetText("NO_SUCH_KEY"));
        }

        [Fact]
        public void CaptureMaskIsReadFromItsPackUriAtCaptureSize()
        {
            using (var mask = ImageUtil.GetBitmapFromLocation("pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/CaptureMask.png"))
            {
                Assert.Equal(new Size(2048, 1536), mask.Size);
                Assert.Equal(255, mask.GetPixel(1024, 768).R);
                Assert.Equal(0, mask.GetPixel(0, 0).R);
            }
        }
    }
}
