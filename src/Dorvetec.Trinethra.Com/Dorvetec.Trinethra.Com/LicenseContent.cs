namespace Dorvetec.Trinethra.Com
{
    /// <summary>
    /// Licence record kept in license.json: the activation fields shared with the deactivation tool,
    /// plus the licence key and the owner's details.
    /// </summary>
    public class LicenseContent : Dorvetec.License.Montage.License.LicenseContent
    {
        public string LicenseKey { get; set; }

        public string Status { get; set; }

        public string PractitionerName { get; set; }

        public string HospitalName { get; set; }

        public string Country { get; set; }

        public string Email { get; set; }

        public string ProductSerialNumber { get; set; }
    }
}
