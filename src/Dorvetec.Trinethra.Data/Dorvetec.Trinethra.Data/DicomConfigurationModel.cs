using System;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing DICOM configuration settings.
    /// </summary>
    public class DicomConfigurationModel
    {
        /// <summary>
        /// Gets or sets the unique identifier for the DICOM configuration.
        /// </summary>
        public int DicomConfigurationID { get; set; }

        /// <summary>
        /// Gets or sets the Application Entity Title (AE Title).
        /// </summary>
        public string AETitle { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the DICOM server.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the port number of the DICOM server.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the DICOM server is enabled.
        /// </summary>
        public bool IsDICOMServer { get; set; }

        /// <summary>
        /// Gets or sets the name of the DICOM server.
        /// </summary>
        public string DICOMServerName { get; set; }

        /// <summary>
        /// Gets or sets the DICOM Application Entity Title.
        /// </summary>
        public string DICOMAETitle { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the DICOM server used for DICOM communication.
        /// </summary>
        public string DICOMIPAddress { get; set; }

        /// <summary>
        /// Gets or sets the port number of the DICOM server used for DICOM communication.
        /// </summary>
        public int DICOMPort { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the configuration was created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the configuration was last updated.
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// Clones the current DicomConfigurationModel instance.
        /// </summary>
        /// <returns>
        /// A new DicomConfigurationModel instance that is a copy of the current instance.
        /// </returns>
        public DicomConfigurationModel Clone()
        {
            // MemberwiseClone makes a shallow copy. Every member is an int, bool, string or
            // DateTime, so the clone shares no mutable state with the original. Editing the
            // clone's Port, IPAddress, DICOMPort or DICOMIPAddress leaves the original untouched.
            // The two address/port pairs are copied independently, and nothing here keeps them
            // consistent with each other.
            return (DicomConfigurationModel)MemberwiseClone();
        }
    }
}
