using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Xml;
using Dorvetec.Trinethra.Loging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;

namespace Dorvetec.Trinethra.Com
{
    /// <summary>
    /// Static helper that checks for, discards and launches product upgrades. The install location
    /// is held in a static field set by AreUpgradesAvaiable, so the discard and download methods
    /// build their paths from the product that was last checked.
    /// </summary>
    public static class Upgrader
    {
       

        /// <summary>
        /// Set by AreUpgradesAvaiable. IsServerVersionDiscared, DiscardVersion,
        /// DicardDownloadedInstaller, DeleteDownloadedInstaller and IsNewVersionDownloaded all read
        /// it, so that call must run first for the same product.
        /// </summary>
        private static string productInsallationLocation = "";

        /// <summary>
        /// Check or update for end user.
        /// Discarded and installed upgrades are checked.
        /// </summary>
        /// <param name="productName"> product name.</param>
        /// <param name="downloaded">out param.downloded version </param>
        /// <returns>enum and if new upgrade then set the value of downloaded object else downloaded is null</returns>
        public static UpgradeStatus AreUpgradesAvaiable(string productName, out Version downloaded)
        {
            // This must run before the local checks below, because IsNewVersionDownloaded and
            // IsServerVersionDiscared build their paths from this field.
            productInsallationLocation = getInstallPath(productName);
            var upgradeUrl = ConfigurationManager.AppSettings["UpgradeURL"];

            Version currentVersion = null;
            downloaded = null;
            Version.TryParse(GetCurrentVersion(productName), out currentVersion);
            Logger.LogInfo("Current version: " + currentVersion.ToString());
            // An installer already on disk takes priority over the server feed, so no network
            // request is made when one is found.
            if (IsNewVersionDownloaded(productName, currentVersion, out downloaded))
            {
                return UpgradeStatus.UPGRADE;
            }
            if (Util.IsInternetAvailable(upgradeUrl))
            {
                var request = WebRequest.Create(upgradeUrl);
                var response = request.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        var doc = new XmlDocument();
                        // With no resolver, external DTDs and entities named in the feed are not
                        // fetched while loading.
                        doc.XmlResolver = null;
                        try
                        {
                            doc.Load(stream);
                            // Item elements anywhere in the feed are checked in document order.
                            // The first one newer than the installed version decides the result,
                            // and later items are never compared.
                            var versions = doc.SelectNodes("//item");
                            if (versions != null)
                                foreach (XmlNode version in versions)
                                {
                                    var nodeText = version.SelectSingleNode("version")?.InnerText;
                                    var pointedVersion = new Version(nodeText);
                                    if (currentVersion < pointedVersion)
                                    {
                                        // downloaded is set even when the version turns out to be
                                        // discarded. Callers must go by the returned status, not
                                        // by downloaded being non-null.
                                        downloaded = pointedVersion;
                                        if (IsServerVersionDiscared(productName, pointedVersion))
                                        {
                                            return UpgradeStatus.NONE;
                                        }

                                        return UpgradeStatus.DOWNLOAD;
                                    }
                                }
                        }
                        catch (XmlException e)
                        {
                            Logger.LogError("Error checking for upgrade", e);
                            // Only XmlException is caught here, and the response is closed on this
                            // path before returning.
                            response.Close();
                            return UpgradeStatus.NONE;
                        }
                    }
                }
            }

            return UpgradeStatus.NONE;
        }

        /// <summary>
        /// Check server version has been discarded by user.
        /// </summary>
        /// <param name="serverVersion">version that shoud checked if it was discarded or not</param>
        /// <returns>
        /// if server version which should be installed currently has been discarded by user manually before
        ///  return true else;
        ///  return false;
        /// </returns>
        public static bool IsServerVersionDiscared(string product,Version serverVersion)
        {
            // The discard file holds one JSON object with a single discardVersion string, so only
            // the most recently discarded version is remembered.
            string discardfilepath = $@"{productInsallationLocation}\{product}\software\data\JsonDiscard";
            if (File.Exists(discardfilepath))
            {
                var json_from_file= File.ReadAllText(discardfilepath);
                if (json_from_file.Length != 0)
                {
                    JObject discardVersions = JObject.Parse(json_from_file);
                    if (serverVersion.ToString() == discardVersions["discardVersion"].ToString())
                    {
                        return true;
                    }    
                }
            }

            return false;

        }
        /// <summary>
        /// Discards version if download version is available in json file and append to json file otherwise creates a now JsonDiscard file and append 
        /// discarded version to file for further use.
        /// </summary>
        /// <param name="producName">name of the product  to verify the installation location.</param>
        /// <param name="discardVersion">version that needs to be discarded and added to file so that no need to show  version as a new update  each time</param>
        public static void DiscardVersion(string producName,Version discardVersion)
        {
           
            // This path must match the one read by IsServerVersionDiscared, or discards are never
            // seen.
            string discardfilepath = $@"{productInsallationLocation}\{producName}\software\data\JsonDiscard";
            if (File.Exists(discardfilepath))
            {
                string json_from_file = File.ReadAllText(discardfilepath);
                if (json_from_file.Length != 0)
                {
                    JObject discardReadVersions = JObject.Parse(json_from_file);
                    // This replaces the earlier value rather than adding to a list. Other
                    // properties already in the file are kept.
                    discardReadVersions["discardVersion"] = discardVersion.ToString();
                    string test1 = JsonConvert.SerializeObject(discardReadVersions, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(discardfilepath, test1);
                }
                else
                {
                    // The file exists but is empty, so a fresh object is written into it.
                    using (StreamWriter sw = File.AppendText(discardfilepath))
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        JSONDiscardedVersions discards = new JSONDiscardedVersions() {discardVersion = $"{discardVersion}"};
                        JsonSerializer jsonSerializer = new JsonSerializer();
                        jsonSerializer.Serialize(writer, discards);
                    }
                }
            }

            // This runs after the branch above, which has already written any existing file, so it
            // only creates the file when it was absent.
            if (!File.Exists(discardfilepath))
            {
                using (StreamWriter sw = File.AppendText(discardfilepath))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    JSONDiscardedVersions discards = new JSONDiscardedVersions() {discardVersion = $"{discardVersion}"};
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    jsonSerializer.Serialize(writer, discards);
                }
            }
        }

        /// <summary>
        ///Dicards the downloaded installer.
        /// </summary>
        /// <param name="productName">productname for accssing program file and installation location</param>
        /// <param name="discardVersion">version that needs to be discarded and added to file so that no need to show  version as a new update  each time</param>
        public static void DicardDownloadedInstaller(string productName, Version discardVersion)
        {
            // This only acts when a download folder for that exact version exists. The version is
            // recorded as discarded before its folder is removed.
            if (Directory.Exists($@"{productInsallationLocation}\{productName}\software\data\upgrade\upgrade_{discardVersion}"))
            {
                DiscardVersion(productName, discardVersion);
                DeleteDownloadedInstaller(productName,discardVersion);

            }
        }

        /// <summary>
        /// Removes the version folder and everything in it. Directory.Delete throws if the folder
        /// does not exist.
        /// </summary>
        public static void DeleteDownloadedInstaller(string productName ,Version tobeDeleted)
        {
            Directory.Delete($@"{productInsallationLocation}\{productName}\software\data\upgrade\upgrade_{tobeDeleted}",true);
        }
        /// <summary>
        /// Download folders are named upgrade_&lt;version&gt;, and the text after the first
        /// underscore is taken as the version.
        /// </summary>
        private static bool IsNewVersionDownloaded(string productName, Version installed, out Version downloaded)
        {
            string updatelocation = $@"{productInsallationLocation}\{productName}\software\data\upgrade";
            downloaded = null;
            if (Directory.Exists(updatelocation))
            {
                var folders = Directory.GetDirectories(updatelocation);
                if (folders.Length > 0)
                {
                    var versionNumbers = new List<string>();
                    foreach (var folder in folders)
                    {
                        // TrimEnd drops a trailing separator so that GetFileName returns the
                        // folder name itself.
                        var lastone = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
                        var versions = lastone.Split('_');
                        versionNumbers.Add(versions[1]);
                        Console.WriteLine(versions[1]);
                    }

                    return IsHigerVersionExisted(installed, versionNumbers, out downloaded);
                }
            }

            Logger.LogInfo("Newer version is not downloaded still");
            return false;
        }

        //return the higher version number is already downloaded or not
        private static bool IsHigerVersionExisted(Version installed, List<string> versionNumbers, out Version downloaded)
        {
            downloaded = null;
            foreach (var number in versionNumbers)
            {
                var version = Version.Parse(number);

                // The first folder newer than the installed version wins, not the newest one.
                // Folder order comes from Directory.GetDirectories, which does not promise any
                // sorting.
                if (version > installed)
                {
                    downloaded = version;
                    Logger.LogInfo($"Newer version {downloaded} is already downloaded");
                    return true;
                }
            }

            return false;
        }

        private static string GetCurrentVersion(string productName)
        {
            try
            {
                // This is the version of the assembly containing this code, whatever product name
                // is passed in.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while reading software version number from assembly file", e);
                return "1.0.0.0";
            }
        }

        public static void StartUpgrading(string productname, UpgradeStatus whatToDo, Version versionToUpgrade)
        {
            string consoleLocation =
                $@"{getInstallPath(productname)}{Path.DirectorySeparatorChar}upgrader{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}Dorvetec.Trinethra.UpgraderConsole.exe";
            Logger.LogInfo($" Invoking Upgrading from {consoleLocation}");
            var action = whatToDo.ToString();
            var process = new Process();
            // The runas verb asks Windows for elevation, and it only takes effect when
            // UseShellExecute is true.
            process.StartInfo.Verb = "runas";
            process.StartInfo.UseShellExecute = true;

            // Double quotes are stripped from the product name so it stays one quoted argument.
            // Example: -p "Prod" -a UPGRADE -v 2.2.0.0.
            process.StartInfo.Arguments = $"-p \"{productname?.Replace("\"", "")}\" -a {action} -v {versionToUpgrade}";
            Logger.LogInfo($"Upgrader arguments: {productname} {action} {versionToUpgrade}");
            process.StartInfo.FileName = consoleLocation;
            process.StartInfo.CreateNoWindow = false;
            process.Start();
          }

        /// <summary>
        /// Gets installation location of the given product.
        /// </summary>
        /// <param name="productName">products name from which installation location is derived</param>
        /// <returns>installed location of a product</returns>
        public static string getInstallPath(string productName)
        {
            // install_folder is read from the 64-bit HKLM view, so a 32-bit process still sees the
            // 64-bit key.
            string keyName = "SOFTWARE\\AlriVan\\" + productName;

            RegistryKey localKey =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            localKey = localKey.OpenSubKey(keyName);
            if (localKey != null)
            {
                var installFolder = localKey.GetValue("install_folder");
                if (installFolder != null)
                {
                    Logger.LogInfo($"Installation location is {installFolder}");
                    return installFolder.ToString();
                }
            }

            return "";
        }

        /// <summary>
        ///  check wheather the installer project download is complete or incomplete.
        /// </summary>
        /// <param name="product">product name of the project for getting installaion loaction</param>
        /// <returns>
        ///     the recorded download status if present
        ///     otherwise an empty string
        /// </returns>
        public static string CheckDownloadStatus(string product)
        {
            // Unlike the other methods, this looks up the install path itself instead of using the
            // cached field.
            string UpgdaerInfo =
                $@"{Upgrader.getInstallPath(product)}\{product}\software\data\UpgraderInfo";
            if (File.Exists(UpgdaerInfo))
            {
                var json = File.ReadAllText(UpgdaerInfo);
                JObject upgraderinfo = JObject.Parse(json);
                // A missing downloadStatus gives null here, and it is reported as an incomplete
                // download.
                string data = (string) upgraderinfo["downloadStatus"];
                if (!string.IsNullOrEmpty(data))
                {
                    return data;
                }

                Logger.LogInfo("Download was incomplete,something went wrong while download");
                return "";
            }

            Logger.LogInfo("Download info not existed");
            return "";
        }
    }
}
