/*
 * Activates the application license from a key file plus practitioner and site details. Browse
 * stores the chosen path in LicenseFile and that file's name, without its extension, in
 * ActivationId. Activate first requires all five contact fields to be filled.
 * ProcessedActivateLicense then reads the file, decrypts it with ActivationId, splits it into
 * parsedData, and submits it only if the product named in the key matches the product given to the
 * constructor. Each ErrorCode returned by Licenser sets IsLicenseActive, usually with a message.
 * Every attempt that reaches ProcessedActivateLicense ends by shutting the application down, and
 * so does the Closing command.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;
using System.Windows;
using RestSharpClient = Dorvetec.Trinethra.Com.LicenseContent;


namespace Dorvetec.Trinethra.VM.ViewModels
{
    /// <summary>
    /// This is to activate the application licence
    /// </summary>
    public class LicenseActivator : BaseViewModel
    {
        /// <summary>
        /// licenseFile first holds a file path; during activation it is overwritten with the file's
        /// text.
        /// </summary>
        private string licenseFile, activationId;
        private bool _isLicenseactive;
        public string LicenseFile
        {
            get
            {
                return licenseFile;
            }
            set
            {
                licenseFile = value;
                OnPropertyChanged("LicenseFile");
            }
        }
        public string ActivationId
        {
            get
            {
                return activationId;
            }
            set
            {
                activationId = value;
                OnPropertyChanged("ActivationId");
            }
        }
        public bool IsLicenseActive
        {
            get
            {
                return _isLicenseactive;
            }
            set
            {
                _isLicenseactive = value;
                OnPropertyChanged("IsLicenseActive");
            }
        }
        /// <summary>
        /// The product given to the constructor; CheckPoduct compares it with the short name that
        /// GetProductName derives from the key.
        /// </summary>
        private string currentPrduct;


        private string practitionerName;
        public string PractitionerName
        {
            get
            {
                return practitionerName;
            }
            set
            {
                practitionerName = value;
                OnPropertyChanged("PractitionerName");
            }
        }
        private string hospitalName;
        public string HospitalName
        {
            get
            {
                return hospitalName;
            }
            set
            {
                hospitalName = value;
                OnPropertyChanged("HospitalName");
            }
        }
        private string country;
        public string Country
        {
            get
            {
                return country;
            }
            set
            {
                country = value;
                OnPropertyChanged("Country");
            }
        }
        private string email;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        private string productSerialNumber;
        public string ProductSerialNumber
        {
            get
            {
                return productSerialNumber;
            }
            set
            {
                productSerialNumber = value;
                OnPropertyChanged("ProductSerialNumber");
            }
        }
        /// <summary>
        /// Selected Product
        /// </summary>
        public LicenseActivator(string product)
        {
            // For CheckPoduct to pass, the product must be one of the short names that
            // GetProductName returns, such as "ClassicHD", compared without regard to case.
            currentPrduct = product;
            Activate = new RelayCommand(ActivateLicense);
            Browse = new RelayCommand(BrowseLicenseFile);
            Closing = new RelayCommand<string>(CloseWindow);

        }

        /// <summary>
        /// Ignores its argument and shuts down the whole application.
        /// </summary>
        private void CloseWindow(string obj)
        {
          
                Application.Current.Shutdown();

        }
        /// <summary>
        /// Open File Dialog to browse License file
        /// </summary>
        private void BrowseLicenseFile()
        {
            // The dialog defaults to the .kk extension and offers an all-files filter as a second
            // choice.
            OpenFileDialog objDialog = new OpenFileDialog();
            objDialog.DefaultExt = ".kk";
            objDialog.Filter = "Pellavel license file (*.kk)|*.kk| All Files (*.*)|*.*";
            if (objDialog.ShowDialog() == true)
            {
                LicenseFile = objDialog.FileName;
                // Example: picking "ABC123.kk" sets ActivationId to "ABC123", which later serves
                // as the decryption key and is sent as the activation code.
                if (!string.IsNullOrEmpty(LicenseFile))
                    ActivationId = Path.GetFileNameWithoutExtension(LicenseFile);
            }
        }

        /// <summary>
        /// Command which activates the license of the application
        /// </summary>
        private void ActivateLicense()
        {
            // When a field is missing, nothing is read and the application is not shut down, so
            // the user can fill the fields in and try again.
            if (CheckForMandatoryFields())
            {
                ProcessedActivateLicense();
            }
            else
            {
                IsLicenseActive = false;
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ATTENTION"), Localizer.GetText("MANDITORY"));
            }

        }
        /// <summary>
        /// Filled in stages: ParseLicenseData sets the key's fields and the contact details, then
        /// ProcessedActivateLicense adds the endpoint, registry path, version, activation code and
        /// key text.
        /// </summary>
        private RestSharpClient parsedData = new RestSharpClient();

        private void ProcessedActivateLicense()
        {
            try
            {
                // An empty path shows the invalid-key message, and the finally block below still
                // shuts the application down.
                if (!string.IsNullOrEmpty(LicenseFile))
                {
                    // From here on, LicenseFile holds the key text, and that text is what is later
                    // sent as LicenseKey.
                    LicenseFile = File.ReadAllText(LicenseFile);
                    Logger.LogInfo("Reading Licensekey file");
                    // Decryption and parsing failures throw; the catch below reports them as an
                    // invalid key and clears both fields.
                    string licenseText = LicenseKeyGenerator.DecryptLicenseText(LicenseFile, ActivationId);
                    Logger.LogInfo("Decrypting Licensekey file");
                    // This must run before CheckPoduct and GetProductName, because both read
                    // parsedData.ProductName, which is set here.
                    ParseLicenseData(licenseText);

                    if (CheckPoduct())
                    {
                        // To pass the API endpoint
                        parsedData.Url = ConfigurationManager.AppSettings.Get("Licenser").ToString();
                        // To pass the Registry path
                        //To Identify Regitry path compatible for Classic,ClassicHD,Classic6.4,NeoHD,VantagePlusDigital,SlitLamp,ION.
                        string kias = "SOFTWARE\\PellavelKinexis\\{0}";
                        // The endpoint comes from the "Licenser" app setting; if that key is
                        // missing, Get returns null, ToString throws, and the catch below handles
                        // it. The product's short name fills the {0} slot, so a key naming the
                        // NeoHD product gives a path ending in \NeoHD. ActivationCode is
                        // overwritten here with ActivationId, replacing the value parsed from the
                        // key.
                        parsedData.Regitry = string.Format(kias, GetProductName());
                        parsedData.SoftwareVersion = ImageUtil.GetCurrentVersion();
                        parsedData.ActivationCode = ActivationId;
                        parsedData.LicenseKey = LicenseFile;
                        var res = Licenser.ActivateLicense(parsedData);
                        // BlockedLicense and Failed only clear IsLicenseActive and show no
                        // message; an ErrorCode not listed leaves IsLicenseActive unchanged.
                        switch (res)
                        {
                            case ErrorCode.EXISTINGKEY:
                                IsLicenseActive = false;
                                MessageBox.Show("Duplicate license. Please contact support");
                                break;
                            case ErrorCode.NOINTERNET:
                                IsLicenseActive = false;
                                DesktopAlertHelper.ShowRadInfoWindow("Attention!", "Internet not available. Please contact support");
                                break;
                            case ErrorCode.INVALIDURL:
                                IsLicenseActive = false;
                                DesktopAlertHelper.ShowRadInfoWindow("Attention!", "Invalid Url. Please contact support");
                                break;
                            case ErrorCode.NOLICENSE:
                                IsLicenseActive = false;
                                DesktopAlertHelper.ShowRadInfoWindow("Attention!", "License not activated. Please contact support");
                                break;
                            case ErrorCode.REGISTRYERROR:
                                IsLicenseActive = false;
                                Logger.LogWarning("error adding to registry");
                                IsLicenseActive = false;
                                DesktopAlertHelper.ShowRadInfoWindow("Attention!", "License not activated. Please contact support");
                                break;
                            case ErrorCode.Success:
                                IsLicenseActive = true;
                                MessageBox.Show("License Activation completed", "License Activation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case ErrorCode.EXPIRED:
                                IsLicenseActive = false;
                                MessageBox.Show("License expired. Please contact support", "License Activation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case ErrorCode.BlockedLicense:
                                IsLicenseActive = false;
                                break;
                            case ErrorCode.Failed:
                                IsLicenseActive = false;
                                break;

                        }
                    }
                    else
                    {
                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("LICENSE"), Localizer.GetText("LICENSE_ACTIVATION_INVALID_ENTRIES"));
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("LICENSE"), Localizer.GetText("LICENSE_ACTIVATION_KEY_IS_INVALID"));
                }
            }
            catch (Exception ex)
            {
                // Reached when reading, decrypting or parsing fails, and also for errors during
                // the call; both fields are cleared before the finally block runs.
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("LICENSE"), Localizer.GetText("LICENSE_ACTIVATION_KEY_IS_INVALID"));
                Logger.LogError("Invalid license type used", ex);
                ActivationId = "";
                LicenseFile = "";
            }
            finally
            {
                // Runs on every outcome of this method, including a successful activation, so the
                // application always closes afterwards.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Browse License file Command
        /// </summary>
        public RelayCommand Browse
        {
            get;
            private set;
        }

        public RelayCommand Activate
        {
            get;
            private set;
        }
        public RelayCommand<string> Closing
        {
            get;
            private set;
        }
        /// <summary>
        /// All five fields must be non-empty; a value made only of spaces still counts as filled.
        /// </summary>
        private bool CheckForMandatoryFields()
        {
            try
            {
                if (!string.IsNullOrEmpty(PractitionerName) && !string.IsNullOrEmpty(HospitalName) && !string.IsNullOrEmpty(Country) && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(ProductSerialNumber))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error while checking mandatory fields", ex);
                return false;
            }

        }
        /// <summary>
        /// Example: a constructor argument "classichd" matches "ClassicHD". An unknown key product
        /// maps to "", which matches only an empty constructor argument.
        /// </summary>
        private bool CheckPoduct()
        {
            string selectedProduct = GetProductName();
            return currentPrduct.Equals(selectedProduct, StringComparison.InvariantCultureIgnoreCase);
        }

        private string GetProductName()
        {
            // Upper-casing makes the match case-insensitive, and two key spellings both map to
            // "ClassicHD". A null ProductName throws here.
            switch (parsedData.ProductName.ToUpper())
            {
                case "FORUSVISION_CLASSIC":
                    return "Classic";
                case "FORUSVISION_CLASSICHD":
                case "3NETHRA CLASSIC HD":
                    return "ClassicHD";
                case "FORUSVISION_CLASSIC_6.4":
                    return "Classic6.4";
                case "FORUSVISION_NEOHD":
                    return "NeoHD";
                case "FORUSVISION_ULTIMA":
                    return "Ultima";
                case "VANTAGE_PLUS_DIGITAL":
                    return "VantagePlusDigital";
                case "PELLAVEL_SLIT_LAMP":
                    return "SlitLamp";
                case "PELLAVEL_ION":
                    return "ION";
                default:
                    return "";
            }
        }
        /// <summary>
        /// The decrypted text is split on '~' and its third field on '|'. Field 1 is the activation
        /// code, field 2 holds the inner values, and field 3 holds the features; field 0 is not
        /// read. The inner parts are product, device count, workstation count, volume type, device
        /// id and montage key, in that order. Fewer than four '~' fields or six '|' parts throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void ParseLicenseData(string LicenseText)
        {
            try
            {
                string[] arrData = LicenseText.Split('~');
                string[] arrInnerData = arrData[2].Split('|');
                parsedData.ActivationCode = arrData[1];
                parsedData.ProductName = arrInnerData[0];
                parsedData.DeviceCount = arrInnerData[1];
                parsedData.WorkstationCount = arrInnerData[2];
                parsedData.VolumeType = arrInnerData[3];
                parsedData.MontageKey = arrInnerData[5];
                parsedData.DeviceId = arrInnerData[4];
                parsedData.Features = arrData[3];
                parsedData.PractitionerName = PractitionerName;
                parsedData.HospitalName = HospitalName;
                parsedData.Country = Country;
                parsedData.Email = Email;
                parsedData.ProductSerialNumber = ProductSerialNumber;
            }
            catch (Exception ex)
            {

                Logger.LogError("Error Parsing License File", ex);
                // Rethrows so that ProcessedActivateLicense's catch shows the invalid-key message.
                throw ex;
            }


        }
    }
}
