/*
 * Loads an image from disk, applies brightness and print-colour presets to it through the imaging
 * tools, and returns a copy of the result sized to the capture buffer. The mask used by both steps
 * is built once in the constructor from the report mask image.
 */
using Dorvetec.Trinethra.Util;
using System;

namespace Dorvetec.Trinethra.VM.ViewModels.TeleMode
{
    public class ImageProcessorTele
    {
        private byte[] imageBuffer;
        private byte[] mask;
        public int BufferSize { get; set; }

        public ImageProcessorTele()
        {
            imageBuffer = ImageBuffers.OriginalImage;
            mask = ImageBuffers.WhiteMask;
            BufferSize = ImageBuffers.CaptureBufferSize;
            // Replaces the white mask taken just above with the report mask bitmap, so the report
            // mask is the one both processing steps use.
            mask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(ImageBuffers.ReportMask), 0, 0);
        }

        /// <summary>
        /// Apply preset
        /// </summary>
        /// <param name="red">red value</param>
        /// <param name="green">green value</param>
        /// <param name="blue">blue value</param>
        /// <param name="brightness">bright value</param>
        /// <param name="FilePath">file path</param>
        /// <returns>byte array</returns>
        public byte[] ApplyPreset(double red, double green, double blue, int brightness, string FilePath)
        {
            try
            {
                // Each call reloads the file, so presets never stack on an earlier result.
                imageBuffer = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(FilePath), 0, 0);

                // Processing is done in place, with the same buffer passed as source and
                // destination.
                ImageToolsUtil.ImagingTools_ApplyBrightness(imageBuffer, imageBuffer, brightness, mask, false);

                // Presets are passed in blue, green, red order.
                ImageToolsUtil.ImagingTools_SetPrintPresets(blue, green, red);

                ImageToolsUtil.ImagingTools_ApplyPrintEnhancement(imageBuffer, imageBuffer, ImageBuffers.PlayerType, ImageTypes.Low, mask);

                // Sized to the capture buffer; if the loaded image is longer, CopyTo throws and
                // the catch returns a zero-filled buffer of the same size.
                var processedImageBuffer = new byte[ImageBuffers.CaptureBufferSize];
                imageBuffer.CopyTo(processedImageBuffer, 0);

                return processedImageBuffer;
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while applying preset in telemedicine", ex);
                return new byte[ImageBuffers.CaptureBufferSize];
            }
        }
    }
}
