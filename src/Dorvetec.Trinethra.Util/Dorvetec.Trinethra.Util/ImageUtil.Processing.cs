using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Dorvetec.Trinethra.Loging;
using Microsoft.Win32;

namespace Dorvetec.Trinethra.Util
{
    /// <summary>
    /// Image processing for the review and image tools: brightness/contrast look-up table, the masks and sizes of
    /// each resolution, WPF/GDI+ bitmap conversion, montage and frame resizing, and the texts and codes of image types.
    /// </summary>
    public static partial class ImageUtil
    {
        /// <summary>
        /// Applies a tone curve (control points, piecewise linear from 0 to 255) with brightness (levels added) and
        /// contrast (percent, about mid-grey) to every channel; returns the raw 24-bit BGR pixels.
        /// </summary>
        public static byte[] CalculateAndApplyLUT(Point[] controlPoints, int brightness, int contrast, Bitmap image)
        {
            var lut = new byte[256];
            double factor = (100.0 + contrast) / 100.0;
            for (int v = 0; v < 256; v++)
            {
                double curve = v;
                for (int i = 1; i < controlPoints.Length; i++)
                {
                    if (v <= controlPoints[i].X)
                    {
                        var a = controlPoints[i - 1];
                        var b = controlPoints[i];
                        curve = b.X == a.X ? b.Y : a.Y + (double)(v - a.X) * (b.Y - a.Y) / (b.X - a.X);
                        break;
                    }
                }
                double value = (curve - 128) * factor + 128 + brightness;
                lut[v] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
            }
            var pixels = BitmapToByteArray(image, 0, 0);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = lut[pixels[i]];
            }
            return pixels;
        }

        /// <summary>
        /// The capture mask the brightness/contrast/sharpness tools keep to: high resolution ("20"), one megapixel
        /// ("1"), the cornea mask for anterior images, else the capture mask.
        /// </summary>
        public static byte[] InitMaskForBcs(string resolution, CaptureModes captureMode, ImageTypes imageType)
        {
            switch (resolution)
            {
                case "20":
                    return ImageBuffers.captureMaskHighRes;
                case "1":
                    return ImageBuffers.captureMask_cornea_OneMp;
            }
            if (imageType == ImageTypes.CORNEA || captureMode == CaptureModes.LEFT_CORNEA || captureMode == CaptureModes.RIGHT_CORNEA || captureMode == CaptureModes.BOTH_CORNEA)
            {
                return ImageBuffers.captureMask_cornea;
            }
            return ImageBuffers.captureMask;
        }

        /// <summary>
        /// Image size of a resolution: "20" the high resolution capture, "1" one megapixel, else left as given.
        /// </summary>
        public static void InitImageSizeForResolution(string resolution, ref int width, ref int height)
        {
            switch (resolution)
            {
                case "20":
                    width = ImageBuffers.CaptureWidthHighRes;
                    height = ImageBuffers.CaptureHeightHighRes;
                    break;
                case "1":
                    width = ImageBuffers.BufferOneMpWidthNhd;
                    height = ImageBuffers.BufferOneMpHeightNhd;
                    break;
            }
        }

        /// <summary>
        /// Fits a montage (width x height) into a width x height frame keeping its proportions, centred on black.
        /// </summary>
        public static Bitmap ResizeMontageImage(Bitmap montage, int montageWidth, int montageHeight, int width, int height)
        {
            double scale = Math.Min((double)width / montageWidth, (double)height / montageHeight);
            int w = (int)Math.Round(montageWidth * scale);
            int h = (int)Math.Round(montageHeight * scale);
            var result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.Clear(Color.Black);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(montage, (width - w) / 2, (height - h) / 2, w, h);
            }
            return result;
        }

        /// <summary>
        /// Copies an image (e.g. a frame of a video) resized to width x height as a JPEG beside the video, named after
        /// it; returns the new file's path.
        /// </summary>
        public static string ResizeAndCopyImage(string sourcePath, string videoPath, int width, int height)
        {
            var path = Path.Combine(Path.GetDirectoryName(videoPath), Path.GetFileNameWithoutExtension(videoPath) + ".Jpeg");
            using (var source = GetBitmapFromLocation(sourcePath))
            using (var resized = new Bitmap(source, width, height))
            {
                resized.Save(path, GetEncoder(ImageFormat.Jpeg), GetJpgQuality());
            }
            return path;
        }

        /// <summary>
        /// Folder of the local analysis server (registry value "TELDAVIO" of the product key).
        /// </summary>
        public static string GetTELDAVIOPathFromRegistry()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlriVan\\" + ApplicationData.ProductCode))
                {
                    return key?.GetValue("TELDAVIO") as string;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error reading the analysis server path from registry", ex);
                return null;
            }
        }

        public static Bitmap BitmapImage2Bitmap(BitmapSource bitmapImage)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(stream);
                using (var bitmap = new Bitmap(stream))
                {
                    return new Bitmap(bitmap);
                }
            }
        }

        public static BitmapImage Base64StringToBitmapImage(string base64)
        {
            return GetBitmapImageFromByteArray(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// DICOM code of the part of the eye an image type shows: "A" anterior segment, "P" posterior (fundus).
        /// </summary>
        public static string GetCodeForImageType(ImageTypes imageType)
        {
            switch (imageType)
            {
                case ImageTypes.CORNEA:
                case ImageTypes.SCLERA:
                case ImageTypes.MEIBOMIAN_GLAND:
                case ImageTypes.TEAR_GLAND:
                case ImageTypes.TEAR_MINISCUS:
                case ImageTypes.LIPIDLAYER:
                case ImageTypes.LLI:
                case ImageTypes.EXTERNAL:
                case ImageTypes.EXTERNAL_EYE:
                case ImageTypes.RETRO_ILLUMINATION:
                    return "A";
                default:
                    return "P";
            }
        }

        /// <summary>
        /// Text of an image's capture mode, as shown and sent with the image.
        /// </summary>
        public static string SetCaptureModeText(ImageTypes imageType, CaptureModes captureMode, ImageAllignmentModes alignment)
        {
            switch (imageType)
            {
                case ImageTypes.CORNEA:
                    return CaptureModeText.CORNEA;
                case ImageTypes.SCLERA:
                    return CaptureModeText.SCLERA;
                case ImageTypes.REDFREE:
                case ImageTypes.MYD_REDFREE:
                    return CaptureModeText.REDFREE;
                case ImageTypes.FFA:
                    return CaptureModeText.FA;
                case ImageTypes.TEAR_MINISCUS:
                    return CaptureModeText.TEAR_MINISCUS;
                case ImageTypes.TEAR_GLAND:
                case ImageTypes.LIPIDLAYER:
                case ImageTypes.LLI:
                    return CaptureModeText.TEAR_FILM;
                case ImageTypes.MEIBOMIAN_GLAND:
                    if (alignment == ImageAllignmentModes.LowerLid)
                    {
                        return CaptureModeText.MEIBOMIAN_LOWER_GLAND;
                    }
                    if (alignment == ImageAllignmentModes.UpperLid)
                    {
                        return CaptureModeText.MEIBOMIAN_UPPER_GLAND;
                    }
                    return CaptureModeText.MEIBOMIAN_GLAND;
            }
            return captureMode == CaptureModes.MONTAGE ? CaptureModeText.MONTAGE : CaptureModeText.COLOUR_FUNDUS;
        }
    }
}
