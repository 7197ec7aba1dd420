/*
 * Entity for a device record: its number, two version strings, and creation and update timestamps.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class Device
    {
        public int DeviceID { get; set; }
        public string DeviceNumber { get; set; }
        public string BomVersion { get; set; }
        public string DmrVersion { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
    }
}
