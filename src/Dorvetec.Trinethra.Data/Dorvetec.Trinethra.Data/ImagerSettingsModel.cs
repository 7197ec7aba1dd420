using System;
using System.Drawing.Imaging;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing imager settings.
    /// </summary>
    public class ImagerSettings
    {
        /// <summary>
        /// Gets or sets the image format.
        /// </summary>
        public string ImageFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether posterior IR is enabled.
        /// </summary>
        public bool PosteriorIR { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether anterior IR is enabled.
        /// </summary>
        public bool AnteriorIR { get; set; }

        /// <summary>
        /// Gets or sets the posterior brightness level.
        /// </summary>
        public int PosteriorBrightness { get; set; }

        /// <summary>
        /// Gets or sets the preview time.
        /// </summary>
        public int PreviewTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether auto laterality is enabled.
        /// </summary>
        public bool AutoLaterality { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the imaging settings.
        /// </summary>
        public int ImageingSettingsID { get; set; }

        /// <summary>
        /// Gets or sets the LLI video duration.
        /// </summary>
        public int LLIVideoDuration { get; set; }

        /// <summary>
        /// Gets the image format based on the specified settings.
        /// </summary>
        public System.Drawing.Imaging.ImageFormat Format
        {
            // This value is computed on every read from the ImageFormat string and is never
            // stored.
            get
            {
                // Null, empty or any casing of "JPEG" maps to Jpeg. Every other value maps to Png,
                // so "jpeg" gives Jpeg while "png", "jpg" and "bmp" all give Png.
                // OrdinalIgnoreCase makes the match independent of culture.
                if (string.IsNullOrEmpty(this.ImageFormat) || string.Compare(this.ImageFormat, "JPEG", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The type is fully qualified because, inside this class, the name ImageFormat
                    // refers to the string property.
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                }
                else
                {
                    return System.Drawing.Imaging.ImageFormat.Png;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether disc marking is enabled.
        /// </summary>
        public bool DiscMarking { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether pupil marking is enabled.
        /// </summary>
        public bool PupilMarking { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the settings were created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the settings were last updated.
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// Gets or sets the auto gain value.
        /// </summary>
        public int AutoGain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether AI grading is enabled.
        /// </summary>
        public bool AiGradingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the assembly settings.
        /// </summary>
        public AssemblySettings Assembly { get; set; }

        /// <summary>
        /// Gets or sets the general imager settings.
        /// </summary>
        public GeneralImagerSettings GeneralImagerSetting { get; set; }

        /// <summary>
        /// Creates a clone of the current ImagerSettings instance.
        /// </summary>
        /// <returns>A new ImagerSettings instance that is a copy of the current instance.</returns>
        public ImagerSettings Clone()
        {
            // This is a shallow copy, so Assembly and GeneralImagerSetting are shared with the
            // original. Changing RGBSettings through the clone changes it in the original too.
            // Assigning a new object to the clone's property does not.
            return (ImagerSettings)this.MemberwiseClone();
        }
    }
}
