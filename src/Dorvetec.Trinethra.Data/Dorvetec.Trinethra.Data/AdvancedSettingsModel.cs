namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing advanced settings model data.
    /// </summary>
    public class AdvancedSettingsModel
    {
        /// <summary>
        /// Gets or sets the unique identifier for the advanced setting.
        /// </summary>
        public int AdvancedSettingID { get; set; }

        /// <summary>
        /// Gets or sets the glare setting.
        /// </summary>
        public double Glare { get; set; }

        /// <summary>
        /// Gets or sets the artifact setting.
        /// </summary>
        public double Artifact { get; set; }

        /// <summary>
        /// Gets or sets the saturated disk setting.
        /// </summary>
        public double SaturatedDisk { get; set; }

        /// <summary>
        /// Gets or sets the uniformity setting.
        /// </summary>
        public double Uniformity { get; set; }

        /// <summary>
        /// Gets or sets the darkness setting.
        /// </summary>
        public double Darkness { get; set; }

        /// <summary>
        /// Gets or sets the normal setting.
        /// </summary>
        public double Normal { get; set; }

        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Clones the current instance of AdvancedSettingsModel.
        /// </summary>
        /// <returns>A new instance of AdvancedSettingsModel that is a copy of the current instance.</returns>
        public AdvancedSettingsModel Clone()
        {
            // MemberwiseClone makes a shallow copy. Every member here is a double, an int or a
            // string, so the copy shares no mutable state. Changing Glare or ProductCode on the
            // clone leaves the original unchanged, and the reverse also holds.
            return (AdvancedSettingsModel)MemberwiseClone();
        }
    }
}
