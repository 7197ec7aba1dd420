using System;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing device information.
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// Gets or sets the unique identifier for the device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the device number.
        /// </summary>
        public string DeviceNumber { get; set; }

        /// <summary>
        /// Gets or sets the BOM version.
        /// </summary>
        public string BomVersion { get; set; }

        /// <summary>
        /// Gets or sets the DMR version.
        /// </summary>
        public string DmrVersion { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the update date.
        /// </summary>
        public DateTime DateUpdated { get; set; }
    }
}
