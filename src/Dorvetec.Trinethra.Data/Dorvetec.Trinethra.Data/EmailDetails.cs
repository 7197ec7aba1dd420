namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// The sender and subject of a report e-mail.
    /// </summary>
    public class EmailDetails
    {
        public string FromEmailAddress { get; set; }
        public string Subject { get; set; }
    }
}
