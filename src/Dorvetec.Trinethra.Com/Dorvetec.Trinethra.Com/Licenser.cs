/*
 * Reads, checks and activates the product licence, which is kept as JSON under the common
 * application data folder. GetLicenseStatus loads the file, checks its activation fields and
 * status, decrypts the key with the activation code, and matches the product and the motherboard
 * ID. It then parses the feature list into the static features list. IsFeatureActive,
 * GetRemainingDays, GetLicenseType and HasLicenseExpired all read that list, so they reflect the
 * last status check. ActivateLicense sends the key to the licence server, writes the file and the
 * registry value only after a 200 reply, and then runs the status check again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Dorvetec.Trinethra.Loging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Dorvetec.Trinethra.Com
{
    /// <summary>
    /// The product licence: license.json under the common application data folder of the product, its key
    /// (decrypted with the activation code) and the licensed features with their expiry dates.
    /// Licence text: "~ActivationCode~Product|DeviceCount|WorkstationCount|VolumeType|DeviceId|MontageKey~CODE=yyyy-MM-dd,CODE=yyyy-MM-dd".
    /// DeviceId is the machine's motherboard serial number (HardwareInfo, as the deactivation sends it); a licence is
    /// refused where it differs or can't be read.
    /// </summary>
    public static class Licenser
    {
        /// <summary>
        /// If any feature has this many days or fewer left, the licence reports ExpiryClose instead
        /// of VALID: 15 days left does, 16 doesn't.
        /// </summary>
        public const int NOTIFICATION_DAYS = 15;

        /// <summary>
        /// Emptied at the start of every GetLicenseStatus call and filled only after the key passes
        /// every check, so a refused licence leaves no feature active. MockFeatures also empties
        /// it.
        /// </summary>
        public static List<Features> features;

        /// <summary>
        /// Default folder name. GetLicenseStatus replaces it with any non-empty name it is given,
        /// and later file reads, file writes and activation then use that name.
        /// </summary>
        private static string product = "VantagePlusDigital";

        public static string GetLicenseFilePath(string productName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.IsNullOrEmpty(productName) ? product : productName, "license.json");
        }

        public static bool DoesLicenseExist(string productName)
        {
            return File.Exists(GetLicenseFilePath(productName));
        }

        /// <summary>
        /// Returns null both for a missing file and for a file that can't be read or parsed (the
        /// second case is logged), so GetLicenseStatus reports both as NotExists.
        /// </summary>
        public static LicenseContent GetLicenseContentFromJsonFile()
        {
            try
            {
                var path = GetLicenseFilePath(product);
                if (!File.Exists(path))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<LicenseContent>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Logger.LogError("Error reading license file", ex);
                return null;
            }
        }

        public static void AddLicenseDataToFile(LicenseContent content)
        {
            var path = GetLicenseFilePath(product);
            // The folder is created if it is missing, and any existing file is replaced as a
            // whole.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(content, Formatting.Indented));
        }

        public static LicenseStatus GetLicenseStatus(string productName)
        {
            try
            {
                if (!string.IsNullOrEmpty(productName))
                {
                    product = productName;
                }
                features = new List<Features>();
                var content = GetLicenseContentFromJsonFile();
                if (content == null)
                {
                    return LicenseStatus.NotExists;
                }
                // This runs before the Status checks, so a file with no activation code or key
                // reports NotActivated whatever its status says.
                if (string.IsNullOrEmpty(content.ActivationCode) || string.IsNullOrEmpty(content.LicenseKey))
                {
                    return LicenseStatus.NotActivated;
                }
                if (string.Equals(content.Status, "DEACTIVATED", StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseStatus.Deactivated;
                }
                if (string.Equals(content.Status, "INVALIDATED", StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseStatus.Invalidated;
                }
                string[] parts;
                try
                {
                    // Any exception while decrypting, for example key text that isn't base64, is
                    // reported as tampering.
                    parts = LicenseKeyGenerator.DecryptLicenseText(content.LicenseKey, content.ActivationCode).Split('~');
                }
                catch (Exception ex)
                {
                    Logger.LogError("License key can not be read", ex);
                    return LicenseStatus.TamperingExists;
                }
                // The text starts with '~', so Split gives an empty parts[0]. For example
                // "~A~P|…~DF=…" yields ["", "A", "P|…", "DF=…"], and parts[1] must equal the
                // stored activation code.
                if (parts.Length < 4 || parts[1] != content.ActivationCode)
                {
                    return LicenseStatus.TamperingExists;
                }
                var inner = parts[2].Split('|');
                var machineId = Dorvetec.License.Montage.License.HardwareInfo.GetMotherboardID();
                // Of the six pipe-separated fields, only [0] (product) and [4] (device ID) are
                // compared. A motherboard ID that comes back null or empty refuses the licence.
                if (inner.Length < 6 || inner[0] != content.ProductName || string.IsNullOrEmpty(machineId) || inner[4] != machineId)
                {
                    return LicenseStatus.InvalidEntries;
                }
                features = ParseFeatures(parts[3]);
                // A feature list with no parsable entry also counts as expired.
                if (features.Count == 0 || features.All(f => f.HasExpired))
                {
                    return LicenseStatus.Expired;
                }
                // One feature near expiry is enough. An already expired feature also has
                // RemainingDays of 15 or less, so a mix of lapsed and live features reports
                // ExpiryClose.
                if (features.Any(f => f.RemainingDays <= NOTIFICATION_DAYS))
                {
                    return LicenseStatus.ExpiryClose;
                }
                return LicenseStatus.VALID;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error checking license status", ex);
                return LicenseStatus.INVALID;
            }
        }

        private static List<Features> ParseFeatures(string text)
        {
            var list = new List<Features>();
            // Entries take the form "CODE=yyyy-MM-dd". Empty entries from doubled commas are
            // dropped, and entries without exactly one '=' or with a date in another form are
            // skipped silently. Codes are trimmed and upper-cased, so " df" becomes "DF".
            foreach (var item in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = item.Split('=');
                DateTime expiry;
                if (pair.Length == 2 && DateTime.TryParseExact(pair[1].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                {
                    list.Add(new Features { Code = pair[0].Trim().ToUpperInvariant(), ExpiryDate = expiry, IsEnabled = true });
                }
            }
            return list;
        }

        /// <summary>
        /// No licence, no features: a mock request enables nothing.
        /// </summary>
        public static void MockFeatures()
        {
            features = new List<Features>();
            Logger.LogInfo("Mock license requested: no feature is enabled without a license");
        }

        public static bool IsFeatureActive(string code)
        {
            // Codes are compared case-sensitively, so only the upper-case form that ParseFeatures
            // stores will match.
            return features != null && features.Any(f => f.Code == code && f.IsEnabled && !f.HasExpired);
        }

        public static int GetRemainingDays(string code)
        {
            var feature = features?.FirstOrDefault(f => f.Code == code && f.IsEnabled);
            // -1 means there is no such feature, but a feature that expired yesterday also gives
            // -1.
            return feature == null ? -1 : feature.RemainingDays;
        }

        public static Dictionary<string, int> GetAllRemainingDays()
        {
            var days = new Dictionary<string, int>();
            // If codes are duplicated, the last entry wins here, while GetRemainingDays takes the
            // first.
            features?.Where(f => f.IsEnabled).ToList().ForEach(f => days[f.Code] = f.RemainingDays);
            return days;
        }

        public static LicenseType GetLicenseType()
        {
            // Only unexpired features count. DF alone gives StandAlone, TM alone gives Oemmode and
            // both give Hybrid, so DF lapsed with TM live gives Oemmode.
            bool standard = IsFeatureActive("DF");
            bool tele = IsFeatureActive("TM");
            if (standard && tele)
            {
                return LicenseType.Hybrid;
            }
            if (standard)
            {
                return LicenseType.StandAlone;
            }
            if (tele)
            {
                return LicenseType.Oemmode;
            }
            return LicenseType.None;
        }

        public static bool HasLicenseExpired(LicenseType type)
        {
            switch (type)
            {
                case LicenseType.StandAlone:
                case LicenseType.Standard:
                    return !IsFeatureActive("DF");
                case LicenseType.Oemmode:
                case LicenseType.TeleMedicine:
                    return !IsFeatureActive("TM");
                case LicenseType.Hybrid:
                case LicenseType.All:
                    // These types count as expired only when both DF and TM have lapsed.
                    return !IsFeatureActive("DF") && !IsFeatureActive("TM");
                default:
                    // Any other type, including None and EvalMode, counts as expired.
                    return true;
            }
        }

        public static bool CanAllowUpgrade(LicenseType type)
        {
            return type != LicenseType.EvalMode && !HasLicenseExpired(type);
        }

        /// <summary>
        /// Activates the licence with the licence server; the licence file is written only when the server accepts it.
        /// </summary>
        public static ErrorCode ActivateLicense(LicenseContent content, bool isUpgrade = false)
        {
            try
            {
                if (string.IsNullOrEmpty(content.Url) || !Uri.IsWellFormedUriString(content.Url, UriKind.Absolute))
                {
                    return ErrorCode.INVALIDURL;
                }
                var clientId = ConfigurationManager.AppSettings["LicenserClientId"];
                var clientSecret = ConfigurationManager.AppSettings["LicenserClientSecret"];
                // This sets the protocol for every later connection in the process, not just this
                // request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (var client = new HttpClient())
                {
                    // The Basic credentials are "id:secret" in base64, taken from the app
                    // settings. A missing setting leaves its part empty.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret)));
                    var body = JsonConvert.SerializeObject(new { Status = "ACTIVATED", LicenseKey = content.LicenseKey, SoftwareVersion = content.SoftwareVersion, Upgrade = isUpgrade });
                    HttpResponseMessage response;
                    try
                    {
                        // The call blocks on .Result. A connection failure throws here and is
                        // reported as NOINTERNET.
                        response = client.PutAsync(content.Url.TrimEnd('/') + "/license-management/license/activate/" + content.ActivationCode, new StringContent(body, Encoding.UTF8, "application/json")).Result;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("License server not reachable", ex);
                        return ErrorCode.NOINTERNET;
                    }
                    switch ((int)response.StatusCode)
                    {
                        case 200:
                            break;
                        case 409:
                            return ErrorCode.EXISTINGKEY;
                        case 410:
                            return ErrorCode.EXPIRED;
                        case 423:
                            return ErrorCode.BlockedLicense;
                        case 404:
                            return ErrorCode.NOLICENSE;
                        default:
                            Logger.LogInfo("License activation refused: " + (int)response.StatusCode);
                            return ErrorCode.Failed;
                    }
                }
                // The status and the file are written only after a 200 reply.
                content.Status = "ACTIVATED";
                AddLicenseDataToFile(content);
                if (!string.IsNullOrEmpty(content.Regitry))
                {
                    try
                    {
                        using (var key = Registry.CurrentUser.CreateSubKey(content.Regitry))
                        {
                            key.SetValue("ActivationCode", content.ActivationCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Error adding license to registry", ex);
                        // The licence file has already been written at this point, so this error
                        // leaves it in place.
                        return ErrorCode.REGISTRYERROR;
                    }
                }
                // The file just written is checked again. A key the server accepted but that fails
                // the local checks, such as one with another machine's ID, returns Failed while
                // the file stays.
                return GetLicenseStatus(product) == LicenseStatus.VALID || GetLicenseStatus(product) == LicenseStatus.ExpiryClose ? ErrorCode.Success : ErrorCode.Failed;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error activating license", ex);
                return ErrorCode.Failed;
            }
        }
    }
}
