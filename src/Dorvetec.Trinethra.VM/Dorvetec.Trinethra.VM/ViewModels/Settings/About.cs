/*
 * Backs the About settings page: the constructor gathers the device number, activation code,
 * product name, version numbers, remaining license time and active license features into bindable
 * properties. Two commands drive the rest. OpenUrl opens one of two fixed web pages or the license
 * agreement window. UpgradeLicenseCommand asks the licensing service for a license using the
 * activation code and the client credentials read from app settings. On a 200 reply the returned
 * key is decrypted, split by ParseLicenseData into the shared parsedData object and activated; on
 * certain refusal codes the stored license file content is rewritten with the new status instead.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    /// <summary>
    /// About View Model
    /// </summary>
    public class About : BaseViewModel
    {
        /// <summary>
        /// The four licensing settings are read once, when the instance is constructed; ToString
        /// runs on the value from AppSettings.Get, which is null for a missing key, so a missing
        /// key makes construction throw.
        /// </summary>
        private string licenseUpgradeUrl = ConfigurationManager.AppSettings.Get("LicenserUpgrade").ToString();
        private string licenser = ConfigurationManager.AppSettings.Get("Licenser").ToString();
        private string licenserClientId = ConfigurationManager.AppSettings.Get("LicenserClientId").ToString();
        private string licenserClientSecret = ConfigurationManager.AppSettings.Get("LicenserClientSecret").ToString();
        /// <summary>
        /// One object is reused across upgrade attempts, so a field set by an earlier attempt keeps
        /// its value unless a later attempt overwrites it; the whole object is what gets activated
        /// or written to the license file.
        /// </summary>
        private LicenseContent parsedData = new LicenseContent();

        /// <summary>
        /// Gets or sets open url command
        /// </summary>
        public RelayCommand<string> OpenUrl { get; set; }

        /// <summary>
        /// Gets productname
        /// </summary>
        private string productName;

        /// <summary>
        /// Gets or sets software version
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets build version
        /// </summary>
        public string BuildVersion { get; set; }

        /// <summary>
        /// Gets or sets productName
        /// </summary>
        public string ProductName
        {
            get { return productName; }
            set
            {
                productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        private string _ProductID;

        /// <summary>
        /// Gets or sets ProductID
        /// </summary>
        public string ProductID
        {
            get { return _ProductID; }
            set
            {
                _ProductID = value;
                OnPropertyChanged("ProductID");
            }
        }

        private string _License;

        /// <summary>
        /// Gets or sets License
        /// </summary>
        public string License
        {
            get { return _License; }
            set
            {
                _License = value;
                OnPropertyChanged("License");
            }
        }

        private DeviceModel deviceData;

        /// <summary>
        /// Gets or sets device data
        /// </summary>
        public DeviceModel DeviceData
        {
            get { return deviceData; }
            set
            {
                deviceData = value;
                OnPropertyChanged("DeviceData");
            }
        }

        /// <summary>
        /// Gets or sets license expiry days
        /// </summary>
        public string LicenseExpireDays
        {
            get; set;
        }

        private List<Features> features;

        /// <summary>
        /// Gets or sets  Features List
        /// </summary>
        public List<Features> Features
        {
            get { return features; }
            set
            {
                features = value;
                OnPropertyChanged("Features");
            }
        }

        /// <summary>
        /// Gets or sets UpgradeLicense Command
        /// </summary>
        public RelayCommand UpgradeLicenseCommand { get; private set; }

        /// <summary>
        /// No method in this class refreshes the displayed values after construction, so they show
        /// the state at the moment this instance was created, even after an upgrade.
        /// </summary>
        public About()
        {
            UpgradeLicenseCommand = new RelayCommand(UpgradeExistingLicense);
            // CurrentDeviceData is cast directly, so a non-null value of another type throws here,
            // while a null value falls through to the not-ready text.
            DeviceData = (DeviceModel)ApplicationData.CurrentDeviceData;
            if (DeviceData != null && DeviceData.DeviceNumber != null)
            {
                string deviceNumber = DeviceData.DeviceNumber;
                ProductID = deviceNumber ?? Localizer.GetText("DEVICE_IS_NOT_READY_TO_USE");
            }
            else
            {
                // Used when there is no device data or the device data carries no device number.
                ProductID = Localizer.GetText("DEVICE_IS_NOT_READY_TO_USE");
            }
            // This activation code is also what UpgradeExistingLicense sends to the service and
            // uses as the decryption key for the returned license.
            License = ImageUtil.GetLicenseActivationCode();
            OpenUrl = new RelayCommand<string>(OpenBrowserURL);
            // For the NHD product code the name comes from TempProductCode, the variant code the
            // Advanced page saves; every other product code is named directly.
            if (ApplicationData.ProductCode == "NHD")
            {
                ProductName = ProductCodes.GetNameForcode(ApplicationData.TempProductCode);
            }
            else
            {
                ProductName = ProductCodes.GetNameForcode(ApplicationData.ProductCode);
            }

            // Item1 holds the software version and Item2 the build version.
            var version = ImageUtil.GetVersionNumber();
            SoftwareVersion = version.Item1;
            BuildVersion = version.Item2;
            // Runs before LoadLicenseFeatures, but neither depends on the other.
            LicenseExpireDays = GetLicenseExpiredays();
            LoadLicenseFeatures();
        }

        /// <summary>
        /// Gets License Expiry days 
        /// </summary>
        /// <returns></returns>
        private string GetLicenseExpiredays()
        {
            // The remaining-days query uses "DF" when the current license type is Df and "TM"
            // otherwise. Tracing the branches: 200 days shows the permanent text, 0 shows today,
            // -3 shows already expired, and 45 shows "45 " followed by the localized days word;
            // exactly 180 still counts as a day figure.
            int diff = ApplicationData.CurrentLicense == LicenseType.Df ? Licenser.GetRemainingDays("DF") : Licenser.GetRemainingDays("TM");

            if (diff > 180)
                return Localizer.GetText("PERMANENT");
            else if (diff == 0)
                return Localizer.GetText("TODAY");
            else if (diff < 0)
                return Localizer.GetText("ALREADY_EXPIRED");
            else
                return diff + " " + Localizer.GetText("DAYS");
        }

        /// <summary>
        /// Load License Features
        /// </summary>
        private void LoadLicenseFeatures()
        {
            try
            {
                // Assigning an empty list first means the binding gets a non-null list even when
                // there are no features or the filter below throws.
                Features = new List<Features>();
                if ( Licenser.features != null && Licenser.features.Count > 0)
                {
                    // Keeps only features that are both enabled and not expired; the order of
                    // Licenser.features is preserved.
                    Features = Licenser.features.Where(i => i.IsEnabled == true && i.HasExpired == false).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error loading license features",ex);
            }
        }

        /// <summary>
        /// Open website
        /// </summary>
        /// <param name="obj">Website to open</param>
        private void OpenBrowserURL(string obj)
        {
            // Any key other than the three handled ones is ignored without feedback.
            switch (obj)
            {
                case "Dorvetec":
                    Process.Start("http://vendor.example/");
                    break;

                case "Pellavel":
                    Process.Start("https://www.partner.example/");
                    break;
                case "EULA":
                    // Only opening the agreement window is guarded; a failure here is logged and
                    // the command returns normally.
                    try
                    {
                        EULA eula = new EULA();
                        eula.Show();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("EULA in standalone :", ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// To login to licenser to upgrade license
        /// </summary>
        private void UpgradeExistingLicense()
        {
            try
            {
                // Both the activation code and the upgrade address must be non-empty, otherwise
                // the user sees the unsuccessful-upgrade alert and nothing is sent.
                if (!string.IsNullOrEmpty(License) && !string.IsNullOrEmpty(licenseUpgradeUrl))
                {
                    // Connectivity is checked against the licenser address, not the upgrade
                    // address.
                    if (DorvetecCareInteractions.IsInternetAvailable(licenser))
                    {
                        // get License  data_from url
                        var licensedata = DorvetecCareInteractions.GetApplicationLicenseData(licenseUpgradeUrl, License, licenserClientId, licenserClientSecret);

                        if (licensedata != null)
                        {
                            // The status is matched as text; a status other than 200, 403, 409,
                            // 415 or 417 ends the upgrade without any message.
                            switch (licensedata.status.ToString())
                            {
                                case "200":
                                    if (licensedata.data != null)
                                    {
                                        // The activation code doubles as the decryption key, so a
                                        // License value that differs from the one the service
                                        // expects gives text that ParseLicenseData cannot split.
                                        var LicenseText = LicenseKeyGenerator.DecryptLicenseText(licensedata.data.LicenseKey, License);

                                        // ParseLicenseData catches and logs its own errors, so
                                        // activation below still runs with whatever fields were
                                        // filled before the failure.
                                        ParseLicenseData(LicenseText);

                                        parsedData.Status = licensedata.status.ToString();
                                        parsedData.Url = licenser;
                                        // Overwrites the activation code parsed from the license
                                        // text with the one shown on the page.
                                        parsedData.ActivationCode = License;
                                        parsedData.LicenseKey = licensedata.data.LicenseKey;

                                        // The second argument is passed as true on this upgrade
                                        // path.
                                        var result = Licenser.ActivateLicense(parsedData, true);

                                        // Only Success and NetworkIssue produce feedback; any
                                        // other result code ends silently.
                                        switch (result)
                                        {
                                            case ErrorCode.Success:
                                                MessageBox.Show(Localizer.GetText("LICENSE_UPGRADE_SUCCESS"), Localizer.GetText("UPGRADE_LICENSE"), MessageBoxButton.OK, MessageBoxImage.Information);
                                                break;

                                            case ErrorCode.NetworkIssue:
                                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("INTERNET_NOT_AVAILABLE"), string.Empty);
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("LICENSE_UPGRADE_UNSUCCESS"), string.Empty);
                                        Logger.LogInfo("License data not found");
                                    }
                                    break;

                                // For these four refusal codes no new license is activated: the
                                // existing license content is read back from the JSON file,
                                // stamped with the new status, saved again, and reported as a
                                // successful upgrade.
                                case "403":
                                case "409":
                                case "415":
                                case "417":
                                    try
                                    {
                                        var data = Licenser.GetLicenseContentFromJsonFile();

                                        parsedData.Status = licensedata.status.ToString();
                                        parsedData.Url = licenser;
                                        parsedData.ActivationCode = License;

                                        // When the file yields nothing, only status, address and
                                        // activation code are refreshed and the other fields keep
                                        // earlier values, which may be defaults.
                                        if (data != null)
                                        {
                                            parsedData.Key = data.Key;
                                            parsedData.Metadata = data.Metadata;
                                            parsedData.LicenseKey = data.LicenseKey;
                                            parsedData.PractitionerName = data.PractitionerName;
                                            parsedData.HospitalName = data.HospitalName;
                                            parsedData.Country = data.Country;
                                            parsedData.Email = data.Email;
                                            parsedData.ProductSerialNumber = data.ProductSerialNumber;
                                        }

                                        // Writes the merged content; a throw from the read or the
                                        // write lands in the catch below and shows the
                                        // unsuccessful alert instead of the success box.
                                        Licenser.AddLicenseDataToFile(parsedData);
                                        MessageBox.Show(Localizer.GetText("LICENSE_UPGRADE_SUCCESS"), Localizer.GetText("UPGRADE_LICENSE"), MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogError("Error during license upgrade", ex);
                                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("LICENSE_UPGRADE_UNSUCCESS"), string.Empty);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("LICENSE_UPGRADE_UNSUCCESS"), string.Empty);
                            Logger.LogInfo("License data not found");
                        }
                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("INTERNET_NOT_AVAILABLE"), string.Empty);
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("LICENSE_UPGRADE_UNSUCCESS"), string.Empty);
                    Logger.LogInfo("No license activation key/ Upgrade url to upgrade license");
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner try, such as a throw from the connectivity check or
                // the service call, are only logged and the user gets no message.
                Logger.LogError("error upgrading license features", ex);
            }
        }

        /// <summary>
        /// Parse License data to AddLicenseData
        /// </summary>
        /// <param name="LicenseText"></param>
        private void ParseLicenseData(string LicenseText)
        {
            try
            {
                // The decrypted text is read as '~'-separated segments. Segment 1 is the
                // activation code, segment 2 is a '|'-separated detail list, and segment 3 is the
                // feature string, so a text such as "x~CODE~P|2|1|V|D|M~F" gives product P, device
                // count 2, workstation count 1, volume type V, device id D, montage key M and
                // features F. Fewer segments or details throw an index error, which is caught
                // below.
                var keyTextsplits = LicenseText.Split('~');
                var activationDetails = keyTextsplits[2].Split('|');
                parsedData.ActivationCode = keyTextsplits[1];
                parsedData.ProductName = activationDetails[0];
                parsedData.DeviceCount = activationDetails[1];
                parsedData.WorkstationCount = activationDetails[2];
                parsedData.VolumeType = activationDetails[3];
                // Detail index 5 feeds MontageKey and index 4 feeds DeviceId, so the assignments
                // are not in index order.
                parsedData.MontageKey = activationDetails[5];
                parsedData.DeviceId = activationDetails[4];
                parsedData.Features = keyTextsplits[3];
            }
            catch(Exception ex)
            {
                Logger.LogError("Error Parsing License File", ex);
            }
         
        }
    }
}
