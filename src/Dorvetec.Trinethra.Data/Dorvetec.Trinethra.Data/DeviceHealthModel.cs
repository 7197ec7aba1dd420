using System;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// One probe reading. The DateTime property has the same name as its type, which C# allows.
    /// </summary>
    public class DeviceHealthModel
    {
        /// <summary>
        /// Gets or sets the probe number.
        /// </summary>
        public string ProbeNumber { get; set; }

        /// <summary>
        /// Gets or sets the probe status.
        /// </summary>
        public string ProbeStatus { get; set; }

        /// <summary>
        /// Gets or sets the fall status.
        /// </summary>
        public bool Fallstatus { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the measurement.
        /// </summary>
        public DateTime DateTime { get; set; }
    }
}
