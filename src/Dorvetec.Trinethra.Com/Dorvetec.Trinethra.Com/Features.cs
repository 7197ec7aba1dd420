using System;

namespace Dorvetec.Trinethra.Com
{
    /// <summary>
    /// A licensed feature ("DF", "TM", "IT", "DM", "DC", "FA", ...) with its expiry date.
    /// </summary>
    public class Features
    {
        public string Code { get; set; }

        public DateTime ExpiryDate { get; set; }

        public bool IsEnabled { get; set; }

        public bool HasExpired
        {
            get { return RemainingDays < 0; }
        }

        public int RemainingDays
        {
            get { return (int)Math.Floor((ExpiryDate.Date - DateTime.Today).TotalDays); }
        }
    }
}
