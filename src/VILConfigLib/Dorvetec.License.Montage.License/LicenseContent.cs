/*
 * Plain data shape that Newtonsoft.Json fills from license.json. JSON keys match property names
 * without regard to case by default, and missing keys leave properties null. The shown
 * deactivation code reads only ActivationCode.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Dorvetec.License.Montage.License
{
    public class LicenseContent
    {
        /// <summary>
        /// Becomes the last segment of the license update URL. If it is null or empty, deactivation
        /// is skipped.
        /// </summary>
        public string ActivationCode { get; set; }

        public string ProductName { get; set; }
        public string DeviceCount { get; set; }
        public string WorkstationCount { get; set; }

        public string Features { get; set; }

        public string MontageKey { get; set; }
        public string VolumeType { get; set; }

        public string DeviceId { get; set; }

        public string[] FeatureList { get; set; }

        public string SoftwareVersion { get; set; }

        public string Metadata { get; set; }

        public string Key { get; set; }

        public string Url { get; set; }

        public string Regitry { get; set; }

    }
}
