/*
 * Holds red, green, blue and brightness integers with a shallow Clone; Newtonsoft.Json skips
 * PrintSettingsID and IsLock, so deserialized JSON leaves both at their defaults.
 */
using Newtonsoft.Json;

namespace Dorvetec.Trinethra.Data
{
    public class PrintSettings
    {
        /// <summary>
        /// UID
        /// </summary>
        [JsonIgnore]
        public int PrintSettingsID { get; set; }

        [JsonIgnore]
        public bool IsLock { get; set; }
        public int RedValue { get; set; }
        public int GreenValue { get; set; }
        public int BlueValue { get; set; }
        public int Brightness { get; set; }
        public PrintSettings Clone() => (PrintSettings)MemberwiseClone();
    }
}
