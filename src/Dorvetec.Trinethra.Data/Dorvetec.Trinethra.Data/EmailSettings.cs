namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing email settings.
    /// </summary>
    public class EmailSettings
    {
        /// <summary>
        /// Gets or sets the unique identifier for the email settings.
        /// </summary>
        public int EmailSettingsId { get; set; }

        /// <summary>
        /// Gets or sets the email service provider.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Gets or sets the body content of the patient mail.
        /// </summary>
        public string PatientMailBody { get; set; }

        /// <summary>
        /// Gets or sets the subject of the patient mail.
        /// </summary>
        public string PatientMailSubject { get; set; }

        /// <summary>
        /// Gets or sets the client ID for Gmail.
        /// </summary>
        public string GmailClientID { get; set; }

        /// <summary>
        /// Gets or sets the client secret for Gmail.
        /// </summary>
        public string GmailSecretID { get; set; }

        /// <summary>
        /// Creates a clone of the current instance.
        /// </summary>
        /// <returns>A new instance of the EmailSettings class that is a clone of the current instance.</returns>
        public EmailSettings Clone()
        {
            // This is a shallow copy of strings and an int, so the clone is independent. It also
            // carries the same GmailClientID and GmailSecretID values as the original.
            return (EmailSettings)MemberwiseClone();
        }
    }
}
