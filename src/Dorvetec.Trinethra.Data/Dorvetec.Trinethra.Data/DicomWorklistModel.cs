namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing DICOM worklist model settings.
    /// </summary>
    public class DicomWorklistModel
    {
        /// <summary>
        /// Gets or sets the local Application Entity (AE) title.
        /// </summary>
        public string LoaclAET { get; set; }

        /// <summary>
        /// Gets or sets the station name.
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// Gets or sets the local port number.
        /// </summary>
        public int LocalPort { get; set; }

        /// <summary>
        /// Gets or sets the SCP (Service Class Provider) AE title.
        /// </summary>
        public string ScpAET { get; set; }

        /// <summary>
        /// Gets or sets the name of the SCP.
        /// </summary>
        public string ScpName { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the SCP.
        /// </summary>
        public string ScpAddress { get; set; }

        /// <summary>
        /// Gets or sets the port number of the SCP.
        /// </summary>
        public int ScpPort { get; set; }

        /// <summary>
        /// Clones the current instance of DicomWorklistModel.
        /// </summary>
        /// <returns>A new instance of DicomWorklistModel that is a copy of the current instance.</returns>
        public DicomWorklistModel Clone()
        {
            // This is a shallow copy. Strings and ints are the only members, so the clone shares
            // nothing that can change underneath it. Editing StationName or the SCP fields on the
            // copy does not affect the original.
            return (DicomWorklistModel)MemberwiseClone();
        }
    }
}
