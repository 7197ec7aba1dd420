/*
 * Takes a product argument, maps it to a product folder under the machine-wide common application
 * data directory, reads license.json there, and sends a deactivation request for its activation
 * code to a licensing web service. Progress and errors are appended to a log file in that same
 * folder. Main must set the three static paths before ActivateLicenseInfo runs, because that
 * method writes to licenseLogPath. ActivateLicenseInfo blocks on the HTTP PUT and returns the task
 * that reads the response body, or null on failure. The request identifies the machine by the
 * board serial from HardwareInfo.
 */
using Dorvetec.License.Montage.License;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Dorvetec.Trinethra.DeactivateLicense
{
    class Program
    {
        static string productCommonDirectory;
        static string licenseDataFilePath;
        static string licenseLogPath;
        static string ProductCode;
        private static string licenseDataFile = "license.json";
        private static string licenseUinstallLog = "LicenseUinstallLog.log";
        private static string commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        private static string licenserClientId = ConfigurationManager.AppSettings.Get("LicenserClientId").ToString();
        private static string licenserClientSecret = ConfigurationManager.AppSettings.Get("LicenserClientSecret").ToString();

        static void Main(string[] args)
        {
            // With no product argument the program exits without writing a log, since the log path
            // depends on the product folder.
            if (args.Length == 0)
                return;

            string activationID = "";
            try
            {
                ProductCode = string.Empty;

                // The match ignores case through ToUpper, so "neohd" maps to folder "NeoHD". Two
                // argument spellings share one folder, and an unrecognised argument falls back to
                // the same folder as "CLASSIC".
                switch (args[0].ToUpper())
                {
                    case "CLASSICHD":
                        ProductCode = "ClassicHD";
                        break;
                    case "CLASSIC":
                        ProductCode = "Classic";
                        break;
                    case "CLASSIC6.4":
                        ProductCode = "Classic6.4";
                        break;
                    case "NEOHD":
                        ProductCode = "NeoHD";
                        break;
                    case "ULTIMA":
                        ProductCode = "Ultima";
                        break;
                    case "FORUSVISION_CLASSIC_PLUS":
                        ProductCode = "ClassicPlus";
                        break;
                    case "BIO":
                    case "VANTAGE_PLUS_DIGITAL":
                        ProductCode = "VantagePlusDigital";
                        break;
                    case "SLITLAMP":
                        ProductCode = "SlitLamp";
                        break;
                    default:
                        ProductCode = "Classic";
                        break;

                }
                // Example: for argument "ultima", the license file is <common
                // data>\Ultima\license.json, and the log sits beside it.
                productCommonDirectory = commonDataPath + Path.DirectorySeparatorChar + ProductCode;
                licenseDataFilePath = productCommonDirectory + Path.DirectorySeparatorChar + licenseDataFile;
                licenseLogPath = productCommonDirectory + Path.DirectorySeparatorChar + licenseUinstallLog;

                // AppendText creates the log file if it is absent, but not its folder. If the
                // product folder is missing, the call throws, and the catch below returns without
                // logging.
                if (!File.Exists(licenseDataFilePath))
                {
                    using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                    {
                        licenceLogObj.WriteLine("Licence file not found");
                        licenceLogObj.Flush();
                        licenceLogObj.Close();
                    }

                    return;
                }

                var licenseContentJSONData = File.ReadAllText(licenseDataFilePath);

                // A JSON null literal yields null and lands in the else branch. Malformed JSON
                // throws into the catch. Keys absent from the file leave their properties null.
                var licenseContent = JsonConvert.DeserializeObject<LicenseContent>(licenseContentJSONData);

                if (licenseContent != null)
                {
                    // ActivationCode is the only value used from the license content. If it is
                    // empty or missing, that is logged and no request is sent.
                    activationID = licenseContent.ActivationCode;

                    if (!string.IsNullOrEmpty(activationID))
                    {

                        using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                        {
                            licenceLogObj.WriteLine("Calling Deactivation for the LicenseID  " + activationID);
                            licenceLogObj.Flush();
                            licenceLogObj.Close();

                        }

                        // When this returns, the PUT has already completed and its status has been
                        // checked. A null return means the call failed and logged its own error,
                        // so nothing more is written here.
                        Task<string> taskResult = ActivateLicenseInfo(activationID);

                        if (taskResult != null)
                        {
                            using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))

                            {

                                // Result blocks until the response body is read, so this line
                                // records the server's reply text.
                                licenceLogObj.WriteLine("Completed Deactivation..  " + taskResult.Result);
                                licenceLogObj.WriteLine("Uninstall complete.....");

                                licenceLogObj.Flush();
                                licenceLogObj.Close();
                            }
                        }
                    }
                    else
                    {
                        using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                        {
                            licenceLogObj.WriteLine("Valid License ID not found . Check License ID in EmailID field");

                            licenceLogObj.Flush();
                            licenceLogObj.Close();
                        }

                    }
                }
                else
                {
                    using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                    {
                        licenceLogObj.WriteLine("Valid License /Product arguments. Check product code in the passed arguments list");

                        licenceLogObj.Flush();
                        licenceLogObj.Close();

                    }
                }

            }

            catch (Exception _ex)
            {
                // The error is recorded only when the log file already exists, from this run or an
                // earlier one. The console message prints only on this error path.
                if (!File.Exists(licenseLogPath))
                    return;
                using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                {

                    // Only the inner exception is written, which adds nothing for exceptions that
                    // have no inner exception.
                    licenceLogObj.WriteLine("Error while Deactivation.. Deactivation is not complete  " + _ex.InnerException);
                    licenceLogObj.Flush();
                    licenceLogObj.Close();
                }

                System.Console.WriteLine("Uninstall complete...");
            }
        }

        /// <summary>
        /// Sends the deactivation PUT synchronously and returns the task that reads the response
        /// body. Any failure, including a non-success status, is logged if possible and turned into
        /// a null return.
        /// </summary>
        private static Task<string> ActivateLicenseInfo(string ActivationText)
        {
            try
            {
                // The value is the baseboard serial from HardwareInfo, or an empty string if the
                // WMI query failed. It is inserted verbatim into the JSON body.
                string processorId = HardwareInfo.GetMotherboardID();
                // The body is built by string concatenation and has the shape
                // {"Status":"DEACTIVATED","DeviceInfo":{"WorkstationID":"<serial>"}}, plus
                // whitespace.
                string json = "{\"Status\" :\"DEACTIVATED\",\"DeviceInfo\" :\r\n" +
                                                "                                { \"WorkstationID\" :\"" + processorId + "\" }}";


                using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                {
                    licenceLogObj.WriteLine("Running Deactivation..  ");
                    licenceLogObj.WriteLine(json);
                    licenceLogObj.Flush();
                    licenceLogObj.Close();

                }

                var client = new System.Net.Http.HttpClient();
                var activationURL = ConfigurationManager.AppSettings.Get("LicenseActivationURL").ToString();
                client.BaseAddress = new Uri(activationURL);
                client.DefaultRequestHeaders.Accept.Clear();

                // Basic scheme: the string "id:secret" is ASCII-encoded and then Base64-encoded.
                string credentialskey = licenserClientId + ":" + licenserClientSecret;
                byte[] authenticationBytes = Encoding.ASCII.GetBytes(credentialskey);

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authenticationBytes));
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));//ACCEPT header


                // The activation code is appended unescaped as the final path segment.
                var actionURl = "license-management/license/update/" + ActivationText;
                System.Net.Http.HttpContent content = new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json");
                Task<System.Net.Http.HttpResponseMessage> result = client.PutAsync(actionURl, content);

                // Result blocks on the PUT. A non-success status makes EnsureSuccessStatusCode
                // throw, which the catch below handles.
                result.Result.EnsureSuccessStatusCode();

                return result.Result.Content.ReadAsStringAsync();
            }
            catch (Exception _ex)
            {
                // As in Main, the error is logged only if the log file already exists; either way
                // the caller receives null.
                if (!File.Exists(licenseLogPath))
                    return null;
                using (StreamWriter licenceLogObj = File.AppendText(licenseLogPath))
                {

                    licenceLogObj.WriteLine("Error While Activation..  " + _ex.Message + " " + _ex.InnerException);
                    licenceLogObj.Flush();
                    licenceLogObj.Close();

                }

                return null;
            }
        }
    }
}
