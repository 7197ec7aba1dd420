namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// One mail account record: address, app password and server.
    /// </summary>
    public class RegisteredEmail
    {
        /// <summary>
        /// UID
        /// </summary>
        public int RegisterEmailID { get; set; }
        public string EmailAddress { get; set; }

        /// <summary>
        /// App password for gmail app login
        /// </summary>
        public string AppPassword { get; set; }
        /// <summary>
        /// POP3 / SMTP Server
        /// </summary>
        public string SmtpServer { get; set; }
    }
}
