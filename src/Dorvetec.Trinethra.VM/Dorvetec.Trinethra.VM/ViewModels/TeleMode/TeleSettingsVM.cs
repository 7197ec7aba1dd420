/*
 * Backs a WPF settings screen for telemedicine mode. It covers imaging options, a password-gated
 * advanced image-quality panel, an about page with license and version details, and print colour
 * presets. The constructor loads imaging, advanced and print settings from the resolved
 * ISettingsRepository. It keeps clones of the imaging and print objects, and Cancel restores
 * values from those clones. Commands from the view switch the visible section through
 * CurrentSetting and save or reset values back to the repository. On the print section, preset
 * previews are generated through ImageProcessorTele into WriteableBitmaps. A sample page can be
 * built from a XAML template bound to this view model and sent to a printer.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.VM.ViewModels.Reports;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Printing;
using System.Collections.ObjectModel;
using UiElements = Dorvetec.Trinethra.Resources.UiElements;
using System.Linq;

namespace Dorvetec.Trinethra.VM.ViewModels.TeleMode
{
    /// <summary>
    /// View model for the telemedicine settings screen. Every bindable property raises
    /// OnPropertyChanged with its own name, so views refresh when values are set from code as well
    /// as from the UI.
    /// </summary>
    public class TeleSettingsVM : Base.BaseViewModel
    {
        private ISettingsRepository isr;
        private static string filename = "Settings.json";
        private static string currentDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// Snapshot of Imagersettings taken at load and after each save; CancelState copies values
        /// back from it.
        /// </summary>
        private ImagerSettings oldImagerSettings;
        /// <summary>
        /// Snapshot of PrintSettings taken at load and after each print save; the "cancle" action
        /// of SavePrintPrest restores Red, Green, Blue and Brightness from it.
        /// </summary>
        private PrintSettings oldPrintSettings;
        /// <summary>
        /// Section keys compared against CurrentSetting; "advanced" is also the repository key used
        /// when saving AdvancedSetting.
        /// </summary>
        private const string imaging = "imaging";
        private const string about = "about";
        private const string advanced = "advanced";
        #region ViewModel properties
        private string licenseID = "";
        private UiElements.CSVhelper csvhelper = new UiElements.CSVhelper();
        private PatientDetails patient;
        private DeviceModel deviceData;
        public string LicenseExpireDays { get; set; }
        private bool canSelectProduct;
        private ImagerSettings imagersettings;
        public RelayCommand SaveTeleSettingsCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand<string> OpenUrl { get; set; }
        public RelayCommand<string> SettingsSelectionCommand { get; private set; }
        private string RepoFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
        /// <summary>
        /// The screen opens on the imaging section until SelectSettings picks another.
        /// </summary>
        private string _currentSetting = imaging;
        private string productName;
        private string _ProductID;
        private string _License;
        /// <summary>
        /// Product codes the advanced panel may offer, chosen by AddProdCodeToAdvFilter from the
        /// running product code; stays null for codes it does not handle.
        /// </summary>
        public IList<string> ProductCodeFilter { get; set; }
        public RelayCommand<string> PasswordCommand { get; set; }
        public RelayCommand UpgradeCommand { get; set; }

        private ObservableCollection<string> _imagingFormats;
        private ObservableCollection<int> _imagingPreviewTime;
        public RelayCommand ResetCommand { get; private set; }
        private AdvancedSettingsModel advancedSetting;
        private bool advancedScreenVisibility;
        /// <summary>
        /// Starts true so the advanced section first shows the password prompt, not the settings.
        /// </summary>
        private bool passwordScreenVisibility = true;
        private string password;
        private string incorrectPassword;
        private bool upgradeAvailable;
        private PrintSettings printSettings;
        #endregion

        public TeleSettingsVM()
        {
            // Build order matters: the settings objects must be loaded before
            // AddProdCodeToAdvFilter writes into AdvancedSetting and before the snapshot methods
            // clone them.
            Logger.LogInfo("settingPath for save setting : " + RepoFilePath);
            licenseID = ImageUtil.GetLicenseID();
            License = licenseID;
            PasswordCommand = new RelayCommand<string>(SelectOption);

            _imagingFormats = new ObservableCollection<string>(){ "JPEG" };
            _imagingPreviewTime = new ObservableCollection<int>() { 0,1,2,3};

            isr = Resolver.Resolve<ISettingsRepository>();
            Imagersettings = isr.GetImagingSettings();
            AdvancedSetting = isr.GetAdvancedSettings();
            // A missing print configuration falls back to a new PrintSettings so UpdatePrintValues
            // and the Red/Green/Blue/Brightness getters never dereference null.
            PrintSettings = isr.GetPrintSettings() ?? new PrintSettings();
            AddProdCodeToAdvFilter();
            UpdatePrintValues();
            UpdateImagerValues();

            SaveTeleSettingsCommand = new RelayCommand(SaveSettings);
            CancelCommand = new RelayCommand(CancelState);
            UpgradeCommand = new RelayCommand(TriggerUpgrade);
            ResetCommand = new RelayCommand(ResetIqaValues);
            DeviceData = (DeviceModel)ApplicationData.CurrentDeviceData;
            // Any device without a number, including no current device at all, shows the localized
            // "not ready" text in place of an ID.
            if (deviceData != null && deviceData.DeviceNumber != null)
            {
                string id = deviceData.DeviceNumber;
                if (id == null)
                {
                    ProductID = Localizer.GetText("DEVICE_IS_NOT_READY_TO_USE");
                }
                else
                {
                    ProductID = id;
                }
            }
            else
            {
                ProductID = Localizer.GetText("DEVICE_IS_NOT_READY_TO_USE");
            }

            OpenUrl = new RelayCommand<string>(OpenBrowserURL);
            Tuple<string, string> versionNumber = ImageUtil.GetVersionNumber();
            SoftwareVersion = versionNumber.Item1;
            BuildVersion = versionNumber.Item2;
            ProductName = ProductCodes.GetNameForcode(ApplicationData.ProductCode);
            // Converted once here into display text; the value is not recomputed while the view
            // model lives.
            LicenseExpireDays = GetLicenseExpiredays();
            SettingsSelectionCommand = new RelayCommand<string>(SelectSettings);
            if (ApplicationData.TeleSoftwareUpgradeAvailable)
            {
                UpgradeAvailable = true;
            }
            PrintSampleVisibility = true;
            // Runs last because it creates the image processor, preset list and bitmaps that
            // LoadPrintSetting and SavePrintPrest later use.
            InitPreset();
        }

        /// <summary>
        /// Clones the live imaging settings so edits made through the bound properties do not also
        /// change the snapshot.
        /// </summary>
        private void UpdateImagerValues()
        {
            oldImagerSettings = Imagersettings.Clone();
        }

        private void UpdatePrintValues()
        {
            oldPrintSettings = PrintSettings.Clone();
        }

        /// <summary>
        /// For the three classic codes the user may pick a product variant. For CHD and C64 the
        /// advanced product code is forced to the running product and selection is locked. Any
        /// other code leaves the filter and CanSelectProduct unchanged.
        /// </summary>
        private void AddProdCodeToAdvFilter()
        {
            if (ApplicationData.ProductCode == "CLS" ||
               ApplicationData.ProductCode == "CLS45" ||
               ApplicationData.ProductCode == "CLSW")
            {
                ProductCodeFilter = ProductCodes.GetClassicVariants();
                CanSelectProduct = true;
            }
            else if (ApplicationData.ProductCode == "CHD")
            {
                ProductCodeFilter = ProductCodes.GetClassicHDVariants();
                AdvancedSetting.ProductCode = ApplicationData.ProductCode;
                CanSelectProduct = false;

            }
            else if (ApplicationData.ProductCode == "C64")
            {
                ProductCodeFilter = ProductCodes.GetClassic64Variants();
                AdvancedSetting.ProductCode = ApplicationData.ProductCode;
                CanSelectProduct = false;
            }
        }

        /// <summary>
        /// Only shuts the application down; the shown code performs no other step for the upgrade.
        /// </summary>
        private void TriggerUpgrade()
        {
            Application.Current.Shutdown();
        }

        private static string GetProductKey()
        {
            return ProductCodes.GetShortNameForCode(ApplicationData.ProductCode);
        }

        public bool CanSelectProduct
        {
            get { return canSelectProduct; }
            set { canSelectProduct = value; OnPropertyChanged("CanSelectProduct"); }
        }

        public ImagerSettings Imagersettings
        {
            get { return imagersettings; }
            set { imagersettings = value; OnPropertyChanged("Imagersettings"); }
        }
        
        public string SoftwareVersion { get; set; }
        public string BuildVersion { get; set; }

        public string ProductName
        {
            get { return productName; }
            set { productName = value; OnPropertyChanged("ProductName"); }
        }

        public string ProductID
        {
            get { return _ProductID; }
            set { _ProductID = value; OnPropertyChanged("ProductID"); }
        }

        public string License
        {
            get { return _License; }
            set { _License = value; OnPropertyChanged("License"); }
        }

        public override object Data
        {
            get { return patient; }
            set { patient = (PatientDetails)value; OnPropertyChanged("Data"); }
        }

        public DeviceModel DeviceData
        {
            get { return deviceData; }
            set { deviceData = value; OnPropertyChanged("DeviceData"); }
        }

        public ObservableCollection<string> ImagingFormats
        {
            get
            {
                return _imagingFormats;
            }
            set
            {
                _imagingFormats = value;
            }
        }
        public ObservableCollection<int> ImagingPreviewTime
        {
            get
            {
                return _imagingPreviewTime;
            }
            set
            {
                _imagingPreviewTime = value;
            }
        }

        /// <summary>
        /// Returned upper-cased, so a stored "jpeg" still matches the "JPEG" entry in
        /// ImagingFormats; the setter stores the value as given.
        /// </summary>
        public string ImageFormat
        {
            get { return Imagersettings.ImageFormat.ToUpper(); }
            set { Imagersettings.ImageFormat = value; 
               OnPropertyChanged("ImageFormat"); }
        }

        /// <summary>
        /// These wrappers write straight into the Imagersettings instance, so edits are live on
        /// that object until CancelState copies the snapshot back.
        /// </summary>
        public int ImagePreview
        {
            get { return Imagersettings.PreviewTime; }
            set { Imagersettings.PreviewTime = value; OnPropertyChanged("ImagePreview"); }
        }

        public bool LateralityDetection
        {
            get { return Imagersettings.AutoLaterality; }
            set { Imagersettings.AutoLaterality = value; OnPropertyChanged("LateralityDetection"); }
        }

        public bool AiGradingEnabled
        {
            get { return Imagersettings.AiGradingEnabled; }
            set { Imagersettings.AiGradingEnabled = value; OnPropertyChanged("AiGradingEnabled"); }
        }

        /// <summary>
        /// Setting the same value again is ignored and raises no notification.
        /// </summary>
        public string CurrentSetting
        {
            get
            {
                return _currentSetting;
            }
            set
            {
                if (_currentSetting == value)
                    return;
                _currentSetting = value;
                OnPropertyChanged("CurrentSetting");
            }
        }

        public AdvancedSettingsModel AdvancedSetting
        {
            get { return advancedSetting; }
            set { advancedSetting = value; OnPropertyChanged("AdvancedSetting"); }
        }

        public bool AdvancedScreenVisibility
        {
            get { return advancedScreenVisibility; }
            set { advancedScreenVisibility = value; OnPropertyChanged("AdvancedScreenVisibility"); }
        }

        public bool PasswordScreenVisibility
        {
            get { return passwordScreenVisibility; }
            set { passwordScreenVisibility = value; OnPropertyChanged("PasswordScreenVisibility"); }
        }
        public string Password
        {
            get { return password; }
            // Clearing the password also clears any earlier "incorrect password" message; a
            // non-empty value leaves the message as it is.
            set
            {
                password = value;
                if (string.IsNullOrEmpty(Password))
                {
                    IncorrectPassword = string.Empty;
                }
                OnPropertyChanged("Password");
            }
        }
        public string IncorrectPassword
        {
            get { return incorrectPassword; }
            set { incorrectPassword = value; OnPropertyChanged("IncorrectPassword"); }
        }
        public bool UpgradeAvailable
        {
            get { return upgradeAvailable; }
            set
            {
                upgradeAvailable = value;
                OnPropertyChanged("UpgradeAvailable");
            }
        }
        public PrintSettings PrintSettings
        {
            get { return printSettings; }
            set { printSettings = value; OnPropertyChanged("PrintSettings"); }
        }
        /// <summary>
        /// Every section switch relocks the advanced panel and clears the typed password, so
        /// leaving and returning requires logging in again.
        /// </summary>
        private void SelectSettings(string setting)
        {
            CurrentSetting = setting;
            PasswordScreenVisibility = true;
            AdvancedScreenVisibility = false;
            Password = string.Empty;
            LoadPrintSetting(CurrentSetting);
        }

        /// <summary>
        /// Reads CurrentSetting, not the argument. Only the "printsettings" section does work here.
        /// </summary>
        private void LoadPrintSetting(string currentSetting)
        {
            if (CurrentSetting == "printsettings")
            {
                // Clearing the cached buffers of the three fixed presets forces GetPresets to
                // regenerate them, since the sample image may change with the product code.
                defaultPresets[0].Preset = null;
                defaultPresets[1].Preset = null;
                defaultPresets[2].Preset = null;
                // Writes the advanced product code into the global ApplicationData, which also
                // changes what other code reading ProductCode sees.
                ApplicationData.ProductCode = AdvancedSetting.ProductCode;
                GetImageForPreset();
                GetPresets();
                // Red, Green, Blue and Brightness read and write PrintSettings themselves, so
                // these assignments keep the values and only raise change notifications for the
                // sliders.
                Red = PrintSettings.RedValue;
                Green = PrintSettings.GreenValue;
                Blue = PrintSettings.BlueValue;
                Brightness = PrintSettings.Brightness;
                SavePrintPrest("apply");
            }
        }

        /// <summary>
        /// Persists advanced and imaging settings but not print settings, which are saved only
        /// through the "save" action of SavePrintPrest. The imaging snapshot is then refreshed so a
        /// later Cancel reverts to what was just saved.
        /// </summary>
        private void SaveSettings()
        {
            isr.UpdateSettings(AdvancedSetting, advanced);
            isr.UpdateSettings(Imagersettings, "ImageSettings");
            UpdateImagerValues();
            UiElements.DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("DATA_SAVED"),
                Localizer.GetText("IFU_restart_app"), string.Empty);
        }
        /// <summary>
        /// Only the "login" option is handled. Login succeeds when the typed text equals the
        /// current local date formatted as yyyyMMdd, for example 20240315 on 15 March 2024.
        /// </summary>
        private void SelectOption(string option)
        {
            if (option == "login")
            {
                if ((DateTime.Now).ToString("yyyyMMdd", CultureInfo.InvariantCulture).Equals(Password))
                {
                    PasswordScreenVisibility = false;
                    AdvancedScreenVisibility = true;
                    // Stored values are copied field by field into the existing AdvancedSetting
                    // object, so anything already bound to that instance keeps its reference. One
                    // change notification is then raised for the whole object.
                    var values = isr.GetAdvancedSettings();
                    AdvancedSetting.Glare = values.Glare;
                    AdvancedSetting.Artifact = values.Artifact;
                    AdvancedSetting.Darkness = values.Darkness;
                    AdvancedSetting.Normal = values.Normal;
                    AdvancedSetting.SaturatedDisk = values.SaturatedDisk;
                    AdvancedSetting.Uniformity = values.Uniformity;
                    AdvancedSetting.ProductCode = values.ProductCode;
                    OnPropertyChanged("AdvancedSetting");
                }
                else if (!string.IsNullOrEmpty(Password))
                {
                    IncorrectPassword = Localizer.GetText("INCORRECT_PASSWORD");
                }
            }
        }

        /// <summary>
        /// Restores the six image-quality thresholds to fixed values and saves at once. Because
        /// SaveSettings writes both groups, the current imaging settings are saved as well.
        /// </summary>
        private void ResetIqaValues()
        {
            AdvancedSetting.Glare = 0.46;
            AdvancedSetting.Artifact = 0.41;
            AdvancedSetting.SaturatedDisk = 0.28;
            AdvancedSetting.Uniformity = 0.47;
            AdvancedSetting.Darkness = 0.72;
            AdvancedSetting.Normal = 0.46;
            OnPropertyChanged("AdvancedSetting");
            SaveSettings();
        }

        private void CancelState()
        {
            // Each section has its own cancel behaviour. Imaging reverts four fields from the
            // snapshot and notifies each wrapper property, advanced relocks the panel, and about
            // returns to the imaging section. Any other section value does nothing.
            switch (CurrentSetting)
            {
                case imaging:
                    Imagersettings.ImageFormat = oldImagerSettings.ImageFormat;
                    Imagersettings.PreviewTime = oldImagerSettings.PreviewTime;
                    Imagersettings.AutoLaterality = oldImagerSettings.AutoLaterality;
                    Imagersettings.AiGradingEnabled = oldImagerSettings.AiGradingEnabled;

                    OnPropertyChanged("ImageFormat");
                    OnPropertyChanged("ImagePreview");
                    OnPropertyChanged("LateralityDetection");
                    OnPropertyChanged("AiGradingEnabled");
                    break;
                case advanced:
                    PasswordScreenVisibility = true;
                    AdvancedScreenVisibility = false;
                    Password = string.Empty;
                    break;
                case about:
                    CurrentSetting = imaging;
                    break;
            }
        }

        /// <summary>
        /// Maps the remaining license days for the "DF" key to display text. For example, 200 gives
        /// the "PERMANENT" text, 0 gives "TODAY", -3 gives "ALREADY_EXPIRED", and 45 gives "45 "
        /// followed by the localized "DAYS" word.
        /// </summary>
        private string GetLicenseExpiredays()
        {

            int days = Licenser.GetRemainingDays("DF");
            if (days > 180)
            {
                return Localizer.GetText("PERMANENT");
            }
            else if (days == 0)
            {
                return Localizer.GetText("TODAY");
            }
            else if (days < 0)
            {
                return Localizer.GetText("ALREADY_EXPIRED");
            }
            else
            {
                return days + " " + Localizer.GetText("DAYS");
            }
        }

        /// <summary>
        /// "Dorvetec" opens the vendor web page with Process.Start, and "EULA" opens the license
        /// window. Failures while creating or showing that window are logged instead of thrown, and
        /// any other argument is ignored.
        /// </summary>
        private void OpenBrowserURL(string obj)
        {
            switch (obj)
            {
                case "Dorvetec":
                    {
                        Process.Start("http://www.vendor.example/");
                        break;
                    }
                case "EULA":
                    {
                        try
                        {
                            Resources.UiElements.EULA eula = new Resources.UiElements.EULA();
                            eula.Show();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("EULA in telemedicine :", ex);
                        }
                        break;
                    }
            }
        }

        #region Print Settings

        /// <summary>
        /// Preview bitmaps for the three fixed presets and the custom slot; GetPresets and
        /// SavePrintPrest copy processed pixel buffers into them.
        /// </summary>
        private WriteableBitmap presetOne;
        private WriteableBitmap presetTwo;
        private WriteableBitmap presetThree;
        private WriteableBitmap customPreset;
        /// <summary>
        /// Label texts of the form "R: 50, G: 40, B: 2, Brightness: 5" shown next to each preset.
        /// </summary>
        private string presetThreeValues;
        private string presetTwoValues;
        private string presetOneValues;
        private string presetImageValues;

        /// <summary>
        /// Preset image one
        /// </summary>
        public WriteableBitmap PresetOne
        {
            get
            {
                return presetOne;
            }

            set
            {
                presetOne = value;
                OnPropertyChanged("PresetOne");
            }
        }

        /// <summary>
        /// Preset image two
        /// </summary>
        public WriteableBitmap PresetTwo
        {
            get
            {
                return presetTwo;
            }

            set
            {
                presetTwo = value;
                OnPropertyChanged("PresetTwo");
            }
        }

        /// <summary>
        /// Preset image Three
        /// </summary>
        public WriteableBitmap PresetThree
        {
            get
            {
                return presetThree;
            }

            set
            {
                presetThree = value;
                OnPropertyChanged("PresetThree");
            }
        }

        /// <summary>
        /// Preset image four of custom
        /// </summary>
        public WriteableBitmap PresetImage
        {
            get
            {
                return customPreset;
            }

            set
            {
                customPreset = value;
                OnPropertyChanged("PresetImage");
            }
        }

        /// <summary>
        /// Red, Green, Blue and Brightness are views over PrintSettings; setting them changes the
        /// object that the "save" action later writes to the repository.
        /// </summary>
        public int Red
        {
            get
            {
                return PrintSettings.RedValue;
            }
            set
            {
                PrintSettings.RedValue = value;
                OnPropertyChanged("Red");
            }
        }

        public int Green
        {
            get
            {
                return PrintSettings.GreenValue;
            }
            set
            {
                PrintSettings.GreenValue = value;
                OnPropertyChanged("Green");
            }
        }

        public int Blue
        {
            get
            {
                return PrintSettings.BlueValue;
            }
            set
            {
                PrintSettings.BlueValue = value;
                OnPropertyChanged("Blue");
            }
        }

        public int Brightness
        {
            get
            {
                return PrintSettings.Brightness;
            }
            set
            {
                PrintSettings.Brightness = value;
                OnPropertyChanged("Brightness");
            }
        }

        /// <summary>
        /// Preset image parameter value for default preset three
        /// </summary>
        public string PresetThreeVlues
        {
            get
            {
                return presetThreeValues;
            }

            set
            {
                presetThreeValues = value;
                OnPropertyChanged("PresetThreeVlues");
            }
        }

        /// <summary>
        /// Preset image parameter value for default preset two
        /// </summary>
        public string PresetTwoVlues
        {
            get
            {
                return presetTwoValues;
            }

            set
            {
                presetTwoValues = value;
                OnPropertyChanged("PresetTwoVlues");
            }
        }

        /// <summary>
        /// Preset image parameter value for default preset one
        /// </summary>
        public string PresetOneVlues
        {
            get
            {
                return presetOneValues;
            }

            set
            {
                presetOneValues = value;
                OnPropertyChanged("PresetOneVlues");
            }
        }

        /// <summary>
        /// Preset image parameter value for default preset four for custom
        /// </summary>
        public string PresetImageVlues
        {
            get
            {
                return presetImageValues;
            }

            set
            {
                presetImageValues = value;
                OnPropertyChanged("PresetImageVlues");
            }
        }

        /// <summary>
        /// Save preset parameter value
        /// </summary>
        private RelayCommand<string> savePreset;
        /// <summary>
        /// This command and the two below are created on first access and then reused.
        /// </summary>
        public RelayCommand<string> SavePreset
        {
            get
            {
                if (savePreset == null)
                {
                    savePreset = new RelayCommand<string>(x => { SavePrintPrest(x); });
                }

                return savePreset;
            }
        }

        /// <summary>
        /// Print command
        /// </summary>
        private RelayCommand print;
        public RelayCommand Print
        {
            get
            {
                if (print == null)
                {
                    print = new RelayCommand(() => { PrintSample(); });
                }

                return print;
            }
        }

        /// <summary>
        /// Command to apply selected preset
        /// </summary>
        private RelayCommand<string> applySelected;
        public RelayCommand<string> PresetCommand
        {
            get
            {
                if (applySelected == null)
                {
                    applySelected = new RelayCommand<string>(x => { ApplySelectedPreset(x); });
                }

                return applySelected;
            }
        }

        /// <summary>
        /// Rebuilt by UpdateReport on every print; reading Report before the first print returns
        /// null.
        /// </summary>
        private FixedDocument report;
        public FixedDocument Report
        {
            get { return report; }
            set { report = value; OnPropertyChanged("Report"); }
        }

        private ImageProcessorTele ipt;
        private IList<PrintSettingsData> defaultPresets;
        private string imagePath;
        /// <summary>
        /// Folder of product-specific sample retina images that the presets are applied to.
        /// </summary>
        private string imgLocation = AppDomain.CurrentDomain.BaseDirectory + @"Resources\SampleImagesForAI\";
        private string templateLocation;
        private bool printSampleVisibility = true;
        public bool PrintSampleVisibility
        {
            get
            {
                return printSampleVisibility;
            }
            set
            {
                printSampleVisibility = value;
                OnPropertyChanged("PrintSampleVisibility");
            }
        }
        /// <summary>
        /// InitPreset
        /// </summary>
        private void InitPreset()
        {
            ipt = new ImageProcessorTele();
            CreatePresets();
        }

        /// <summary>
        /// GetImageForPreset
        /// </summary>
        private void GetImageForPreset()
        {
            try
            {
                switch (ApplicationData.ProductCode)
                {
                    case "CLS":
                        imagePath = System.IO.Path.Combine(imgLocation, "CLS_Retina.Jpeg");
                        break;
                    case "CLS45":
                        imagePath = System.IO.Path.Combine(imgLocation, "CLS45_Retina.Jpeg");
                        break;
                    case "CLSW":
                        imagePath = System.IO.Path.Combine(imgLocation, "CLS45W_Retina.Jpeg");
                        break;
                    case "C64":
                        imagePath = System.IO.Path.Combine(imgLocation, "C64_Retina.Jpeg");
                        break;
                    case "CHD":
                        imagePath = System.IO.Path.Combine(imgLocation, "CHD_Retina.Jpeg");
                        break;
                }
            }
            catch(Exception e)
            {
                Logger.LogError("Error while loading image for print settings", e);
            }
        }

        /// <summary>
        /// CreatePresets
        /// </summary>
        private void CreatePresets()
        {
            defaultPresets = new List<PrintSettingsData>();
            defaultPresets.Add(new PrintSettingsData()
            {
                RedValue = 50,
                GreenValue = 40,
                BlueValue = 2,
                Brightness = 5
            });
            defaultPresets.Add(new PrintSettingsData()
            {
                RedValue = 70,
                GreenValue = 60,
                BlueValue = 3,
                Brightness = 5
            });
            defaultPresets.Add(new PrintSettingsData()
            {
                RedValue = 90,
                GreenValue = 80,
                BlueValue = 2,
                Brightness = 5
            });
            defaultPresets.Add(new PrintSettingsData()
            {
                RedValue = 50,
                GreenValue = 40,
                BlueValue = 2,
                Brightness = 5
            });

            // Preset three, for example, gives "R: 90, G: 80, B: 2, Brightness: 5".
            PresetThreeVlues = "R" + ": " + defaultPresets[2].RedValue + ", "
                           + "G" + ": " + defaultPresets[2].GreenValue + ", "
                           + "B" + ": " + defaultPresets[2].BlueValue + ", "
                           + "Brightness" + ": " + defaultPresets[2].Brightness;
            PresetTwoVlues = "R" + ": " + defaultPresets[1].RedValue + ", "
                           + "G" + ": " + defaultPresets[1].GreenValue + ", "
                           + "B" + ": " + defaultPresets[1].BlueValue + ", "
                           + "Brightness" + ": " + defaultPresets[1].Brightness;
            PresetOneVlues = "R" + ": " + defaultPresets[0].RedValue + ", "
                           + "G" + ": " + defaultPresets[0].GreenValue + ", "
                           + "B" + ": " + defaultPresets[0].BlueValue + ", "
                           + "Brightness" + ": " + defaultPresets[0].Brightness;

            // All four bitmaps use the capture dimensions and pixel format from ImageBuffers, so a
            // processed buffer of ipt.BufferSize bytes can be copied into each one.
            presetOne = new WriteableBitmap(ImageBuffers.CaptureWidth,
                    ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                    ImageBuffers.MediaFormat, null);
            presetTwo = new WriteableBitmap(ImageBuffers.CaptureWidth,
                        ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                        ImageBuffers.MediaFormat, null);
            presetThree = new WriteableBitmap(ImageBuffers.CaptureWidth,
                    ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                    ImageBuffers.MediaFormat, null);
            PresetImage = new WriteableBitmap(ImageBuffers.CaptureWidth,
                    ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi,
                    ImageBuffers.MediaFormat, null);

        }

        /// <summary>
        /// GetPresets from db
        /// </summary>
        private void GetPresets()
        {
            try
            {
                if (imagePath != null)
                {
                    if (defaultPresets[0].Preset == null)
                    {
                        defaultPresets[0].Preset = ipt.ApplyPreset(defaultPresets[0].RedValue,
                            defaultPresets[0].GreenValue, defaultPresets[0].BlueValue,
                            defaultPresets[0].Brightness, imagePath);
                        presetOne.FromByteArray(defaultPresets[0].Preset, 0, ipt.BufferSize);
                    }

                    if (defaultPresets[1].Preset == null)
                    {
                        defaultPresets[1].Preset = ipt.ApplyPreset(defaultPresets[1].RedValue,
                            defaultPresets[1].GreenValue, defaultPresets[1].BlueValue,
                            defaultPresets[1].Brightness, imagePath);
                        presetTwo.FromByteArray(defaultPresets[1].Preset, 0, ipt.BufferSize);
                    }

                    if (defaultPresets[2].Preset == null)
                    {
                        defaultPresets[2].Preset = ipt.ApplyPreset(defaultPresets[2].RedValue,
                       defaultPresets[2].GreenValue, defaultPresets[2].BlueValue,
                       defaultPresets[2].Brightness, imagePath);
                        presetThree.FromByteArray(defaultPresets[2].Preset, 0, ipt.BufferSize);
                    }

                    defaultPresets[3].Preset = ipt.ApplyPreset(PrintSettings.RedValue,
                        PrintSettings.GreenValue, PrintSettings.BlueValue,
                        PrintSettings.Brightness, imagePath);
                    customPreset.FromByteArray(defaultPresets[3].Preset, 0, ipt.BufferSize);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while applying presets in telemedicine", e);
            }
           
        }

        /// <summary>
        /// ApplySePreset
        /// </summary>
        /// <param name="slectedPreset"></param>
        private void ApplySelectedPreset(string slectedPreset)
        {
            int index = 0;
            switch (slectedPreset)
            {
                case "One":
                    index = 0;
                    break;
                case "Two":
                    index = 1;
                    break;
                case "Three":
                    index = 2;
                    break;
            }
            Red = defaultPresets[index].RedValue;
            Green = defaultPresets[index].GreenValue;
            Blue = defaultPresets[index].BlueValue;
            Brightness = defaultPresets[index].Brightness;
            SavePrintPrest("apply");
        }

        /// <summary>
        /// Save print preset
        /// </summary>
        /// <param name="value"></param>
        private void SavePrintPrest(string value)
        {
            switch (value)
            {
                case "cancle":
                    Red = oldPrintSettings.RedValue;
                    Green = oldPrintSettings.GreenValue;
                    Blue = oldPrintSettings.BlueValue;
                    Brightness = oldPrintSettings.Brightness;
                    // The recursive "apply" regenerates the custom preview from the restored
                    // values so the image matches the sliders again.
                    SavePrintPrest("apply");
                    break;
                case "save":
                    isr.UpdateSettings(PrintSettings, "PrintSettings");
                    UpdatePrintValues();
                    Resources.UiElements.DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("DATA_SAVED"),
                        Localizer.GetText("IFU_restart_app"), string.Empty);
                    break;
                case "apply":
                    defaultPresets[3].Preset = ipt.ApplyPreset(PrintSettings.RedValue,
                         PrintSettings.GreenValue, PrintSettings.BlueValue,
                         PrintSettings.Brightness, imagePath);
                    customPreset.FromByteArray(defaultPresets[3].Preset, 0, ipt.BufferSize);
                    break;

            }
        }

        /// <summary>
        /// Print sample
        /// </summary>
        private void PrintSample()
        {
            // The custom label is rebuilt from the live values just before the report is created,
            // so a printed sample reflects the current slider settings.
            PresetImageVlues = "R" + ": " + PrintSettings.RedValue + ", "
                          + "G" + ": " + PrintSettings.GreenValue + ", "
                          + "B" + ": " + PrintSettings.BlueValue + ", "
                          + "Brightness" + ": " + PrintSettings.Brightness;
            UpdateReport();
            PrintPdf();
        }

        /// <summary>
        /// UpdateReport
        /// </summary>
        private void UpdateReport()
        {
            templateLocation = AppDomain.CurrentDomain.BaseDirectory + "ReportTemplates\\";
            report = new FixedDocument();
            string filename = templateLocation + "TestPrintSettings" + ".xaml";
            using (var pageStream = File.OpenRead(filename))
            {
                var pageContext = new ParserContext { BaseUri = new Uri(filename + "\\") };
                var page = XamlReader.Load(pageStream, pageContext) as PageContent;
                report.Pages.Add(page);
            }
            // Bindings in the loaded page resolve against this view model, which is how the preset
            // images and labels reach the printout.
            report.DataContext = this;
        }

        /// <summary>
        /// print the page
        /// </summary>
        private void PrintPdf()
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.PrintTicket = printDialog.PrintQueue.DefaultPrintTicket;
            printDialog.PrintQueue.DefaultPrintTicket.PageBorderless = PageBorderless.Borderless;
            printDialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
            printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            printDialog.PrintTicket.OutputQuality = OutputQuality.High;
            printDialog.PrintTicket.PhotoPrintingIntent = PhotoPrintingIntent.PhotoBest;

            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintDocument(this.report.DocumentPaginator, "Report");
            }
        }
        #endregion
    }
}
