using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media.Imaging;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Loging;
using Microsoft.Win32;

namespace Dorvetec.Trinethra.Util
{
    /// <summary>
    /// Review, report and export helpers: white masks, FA time stamp, EXIF, names and texts.
    /// </summary>
    public static partial class ImageUtil
    {
        private const int UserCommentTag = 37510;

        /// <summary>
        /// White mask from a capture mask: white where the mask is dark (outside the field of view), black inside.
        /// </summary>
        public static byte[] ConvertCaptureMaskToWhiteMask(Bitmap captureMask)
        {
            if (captureMask == null)
            {
                return null;
            }
            byte[] mask = BitmapToByteArray(captureMask, 0, 0);
            for (int i = 0; i < mask.Length; i++)
            {
                mask[i] = (byte)(255 - mask[i]);
            }
            return mask;
        }

        /// <summary>
        /// Whitens the image outside the field of view of the report mask of its resolution.
        /// </summary>
        public static byte[] ApplyWhiteMaskForMontage(byte[] image, string resolution)
        {
            string reportMask = resolution == "20" ? ImageBuffers.ReportMaskHR : resolution == "1" ? ImageBuffers.ReportMask_OneMp : ImageBuffers.ReportMask;
            byte[] white = string.IsNullOrEmpty(reportMask) ? null : ConvertCaptureMaskToWhiteMask(GetBitmapFromLocation(reportMask));
            if (white == null || white.Length != image.Length)
            {
                return image;
            }
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = Math.Max(image[i], white[i]);
            }
            return image;
        }

        /// <summary>
        /// Writes the FA timer kept in the image's EXIF user comment onto the pixels, at the lower left corner.
        /// </summary>
        public static byte[] ApplyTimeStampOnFAImage(byte[] image, Bitmap source)
        {
            try
            {
                if (source == null || !source.PropertyIdList.Contains(UserCommentTag))
                {
                    return image;
                }
                string stamp = Encoding.UTF8.GetString(source.GetPropertyItem(UserCommentTag).Value).TrimEnd('\0').Trim();
                if (stamp.StartsWith("ASCII"))
                {
                    stamp = stamp.Substring(8).Trim('\0', ' ');
                }
                if (string.IsNullOrEmpty(stamp))
                {
                    return image;
                }
                using (Bitmap bitmap = GetBitmapFromByteArray(image, source.Width, source.Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(12, source.Height / 30), FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    graphics.DrawString(stamp, font, Brushes.White, 10, source.Height - font.Height - 10);
                    return BitmapToByteArray(bitmap, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error applying time stamp on FA image", ex);
                return image;
            }
        }

        public static BitmapImage ByteArrayToBitmapImage(byte[] pixels, int width, int height)
        {
            using (Bitmap bitmap = GetBitmapFromByteArray(pixels, width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return GetBitmapImageFromByteArray(stream.ToArray());
            }
        }

        /// <summary>
        /// Writes the image to its path with the program's EXIF data: version, date, maker, model and laterality.
        /// </summary>
        public static void AddExifDataForImage(Image image, string path, string laterality, ImageFormat format)
        {
            try
            {
                image.SetPropertyItem(AddMetadata(Assembly.GetExecutingAssembly().GetName().Version.ToString(), 0x0131));
                image.SetPropertyItem(AddMetadata(DateTime.Now.ToString(), 0x0132));
                image.SetPropertyItem(AddMetadata("Dorvetec Health Pvt.ltd.", 0x0110));
                image.SetPropertyItem(AddMetadata(ProductCodes.GetNameForcode(ApplicationData.ProductCode), 0x010f));
                image.SetPropertyItem(AddMetadata(string.IsNullOrEmpty(laterality) ? "L" : laterality, 0x010e));
                if (format == ImageFormat.Jpeg)
                {
                    image.Save(path, GetEncoder(format), GetJpgQuality());
                }
                else
                {
                    image.Save(path, format);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error adding EXIF data to " + path, ex);
            }
        }

        /// <summary>
        /// Export name of an image (no extension): visit folder, image type, focus, laterality and running number.
        /// </summary>
        public static string CreateImageName(string visitPath, ImageTypes imageType, ImageAllignmentModes focus, string laterality, int number)
        {
            string visit = Path.GetFileName((visitPath ?? string.Empty).TrimEnd('\\', '/'));
            return string.Format("{0}_{1}_{2}_{3}_{4}", visit, imageType, focus, laterality, number);
        }

        public static string SetResolutionText(string resolution)
        {
            switch (resolution)
            {
                case "20":
                    return "20 MP";
                case "1":
                    return "1 MP";
                case "5":
                    return "5 MP";
                default:
                    return string.Empty;
            }
        }

        public static string GetLicenseID()
        {
            return Licenser.GetLicenseContentFromJsonFile()?.LicenseKey ?? string.Empty;
        }

        public static string GetLicenseActivationCode()
        {
            return Licenser.GetLicenseContentFromJsonFile()?.ActivationCode ?? string.Empty;
        }

        /// <summary>
        /// Data folder of the product: the "DataPath" value of its registry key, else its image folder.
        /// </summary>
        public static string GetFHPLPathFromRegistry()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlriVan\\" + ApplicationData.ProductCode))
                {
                    var value = key?.GetValue("DataPath") as string;
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error reading data path from registry", ex);
            }
            return GetImagePath(ApplicationData.ProductCode);
        }

        /// <summary>
        /// Folder holding the patients' visits in tele (OEM) mode: the "TeleModeDataPath" setting, else the data folder.
        /// </summary>
        public static string GetDataPathForTeleMode()
        {
            var configured = System.Configuration.ConfigurationManager.AppSettings["TeleModeDataPath"];
            return string.IsNullOrEmpty(configured) ? GetFHPLPathFromRegistry() : configured;
        }
    }
}
