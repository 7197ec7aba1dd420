/*
 * Scales a System.Drawing bitmap to an exact width and height with high-quality bicubic drawing,
 * and returns a new bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// Resizes a bitmap (e.g. a rendered annotation layer back to the capture size).
    /// </summary>
    public static class ReSizeImage
    {
        public static Bitmap Resize(Bitmap image, int width, int height)
        {
            // Returns a new bitmap; the source is left untouched, and the caller owns both and
            // disposes them.
            var result = new Bitmap(width, height);
            // Copies the source DPI so the resized image keeps the same resolution metadata.
            result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Stretches the whole source to fill the target without keeping the aspect ratio:
                // 400x300 drawn into 200x200 is squeezed horizontally more than vertically.
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return result;
        }
    }
}
