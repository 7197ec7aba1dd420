using System;
using System.Globalization;

namespace Dorvetec.Trinethra.Dicm.Util
{
    public static class Utils
    {
        /// <summary>
        /// The image type sent with an uploaded image: the capture mode text the spooler row holds (Retina, Montage, Cornea…).
        /// </summary>
        public static string GetImageType(string imageType)
        {
            return string.IsNullOrEmpty(imageType) ? string.Empty : imageType.Trim();
        }

        /// <summary>
        /// The date of birth as the patient form takes it (yyyy-MM-dd), empty when not known.
        /// </summary>
        public static string ConvertDobToString(DateTime? dateOfBirth)
        {
            return dateOfBirth.HasValue ? dateOfBirth.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}
