/*
 * Backs a service settings screen behind a login step. SelectOption compares the entered Password
 * with today's date in yyyyMMdd form and, on a match, swaps the password panel for the advanced
 * panel. The advanced panel edits an AdvancedSettingsModel loaded through the resolved settings
 * repository; ResetIqaValues restores fixed values, and LoadCameraSettings asks the connected
 * camera to run "saveUserSet". BeginEdit snapshots the model, InTransaction compares against that
 * snapshot and the chosen ProductCode, and SaveSettings calls EndEdit only when something changed.
 * ApplicationData.ProductCode decides which product variants are offered, and "NHD" keeps its
 * choice in ApplicationData.TempProductCode.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using System;
using System.Collections.Generic;
using Dorvetec.Trinethra.Util;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    public class Service : BaseViewModel
    {
        protected ISettingsRepository settingsRepo;
        bool canSelectProduct;
        private bool passwordScreenVisibility = true;
        /// <summary>
        /// Snapshot from BeginEdit and EndEdit; InTransaction compares against it, and CancelEdit
        /// restores a clone of it.
        /// </summary>
        private AdvancedSettingsModel OldAdvancedSetting;
        public bool CanSelectProduct { get => canSelectProduct; set { canSelectProduct = value; OnPropertyChanged("CanSelectProduct"); } }

        public AdvancedSettingsModel AdvancedSetting
        {
            get => advancedSetting;
            set
            {
                advancedSetting = value; OnPropertyChanged("AdvancedSetting");
            }
        }
        private AdvancedSettingsModel advancedSetting;

        public bool AdvancedScreenVisibility
        {
            get => advancedScreenVisibility;
            set
            {
                advancedScreenVisibility = value;
                OnPropertyChanged("AdvancedScreenVisibility");
            }
        }
        private bool advancedScreenVisibility;
        public bool PasswordScreenVisibility
        {
            get => passwordScreenVisibility;
            set { passwordScreenVisibility = value; OnPropertyChanged("PasswordScreenVisibility"); }
        }
        public string Password
        {
            get => password;
            set
            {
                password = value;
                // Clearing the password also clears the error text.
                if (string.IsNullOrEmpty(Password))
                {
                    IncorrectPassword = string.Empty;
                }

                OnPropertyChanged("Password");
            }
        }
        private string password;
        public string IncorrectPassword
        {
            get => incorrectPassword;
            set { incorrectPassword = value; OnPropertyChanged("IncorrectPassword"); }
        }
        private string incorrectPassword;

        /// <summary>
        /// Product code picked on screen; EndEdit writes it into AdvancedSetting and into
        /// ApplicationData.TempProductCode.
        /// </summary>
        public string ProductCode
        {
            get => productCode;
            set
            {
                productCode = value;
                OnPropertyChanged("ProductCode");
            }
        }
        private string productCode;

        public IList<string> ProductCodeFilter { get; set; }
        public RelayCommand<string> PasswordCommand { get; set; }
        public RelayCommand SaveSettingsCommand { get; private set; }
        public RelayCommand ResetCommand { get; private set; }
        public RelayCommand LoadCameraSettingsCommand { get; private set; }

        public Service()
        {
            settingsRepo = Resolver.Resolve<ISettingsRepository>();
            PasswordCommand = new RelayCommand<string>(this.SelectOption);
            SaveSettingsCommand = new RelayCommand(SaveSettings);
            ResetCommand = new RelayCommand(ResetIqaValues);
            LoadCameraSettingsCommand = new RelayCommand(LoadCameraSettings);
            AdvancedSetting = settingsRepo.GetAdvancedSettings();
            // AddProdCodeToAdvFilter overwrites the loaded ProductCode before BeginEdit, so the
            // snapshot already holds the adjusted value.
            AddProdCodeToAdvFilter();
            BeginEdit();
            PasswordScreenVisibility = true;
            // "NHD" keeps its selected variant in TempProductCode; other products show the code
            // stored in the settings.
            if (ApplicationData.ProductCode == "NHD")
            {
                ProductCode = ApplicationData.TempProductCode;
            }
            else
            {
                ProductCode = AdvancedSetting.ProductCode;
            }
        }

        /// <summary>
        /// Runs the camera call on a worker thread behind a wait cursor. The continuation returns
        /// to the UI thread to report success (result 0) or failure and to restore the cursor. If
        /// no camera object exists, nothing happens; if no device is connected, a desktop alert is
        /// shown instead.
        /// </summary>
        private async void LoadCameraSettings()
        {
            try
            {
                if (ApplicationData.IsDeviceConnected)
                {
                    if (ApplicationManager.cam != null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        // Starts at a nonzero value, so an unassigned result is reported as a
                        // failure.
                        int res = 100;
                        await Task.Run(() =>
                         {
                             res = ApplicationManager.cam.Set("saveUserSet", null);

                         }).ContinueWith(t =>
                         {
                             Application.Current.Dispatcher.Invoke(() =>
                             {
                                 if (res == 0)
                                 {
                                     Logger.LogInfo($"Successfully loaded CSET file settings to camera ");
                                     MessageBox.Show(Localizer.GetText("CAMERA_LOAD_SUCCESS"), Localizer.GetText("MESSAGE"), MessageBoxButton.OK, MessageBoxImage.Information);

                                 }
                                 else
                                 {
                                     Logger.LogInfo($"Failed to load CSET file settings to camera ");
                                     MessageBox.Show(Localizer.GetText("CAMERA_LOAD_UNSUCCESS"), Localizer.GetText("MESSAGE"), MessageBoxButton.OK, MessageBoxImage.Information);
                                 }
                                 Mouse.OverrideCursor = Cursors.Arrow;
                             });

                         });
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), "Device Not Connected", "");
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Logger.LogError("Error while loading camera CSET file in service engineer screen", ex);
            }
        }

        /// <summary>
        /// Picks the variant list, and whether the user may choose from it, by the running product
        /// code: the three classic codes and "NHD" allow a choice, while "CHD" and "C64" do not.
        /// "NHD" takes its code from TempProductCode and returns early; every other path sets
        /// AdvancedSetting.ProductCode to ApplicationData.ProductCode. An unlisted code leaves
        /// ProductCodeFilter null.
        /// </summary>
        private void AddProdCodeToAdvFilter()
        {
            if (ApplicationData.ProductCode == "CLS" || ApplicationData.ProductCode == "CLS45" || ApplicationData.ProductCode == "CLSW")
            {
                ProductCodeFilter = ProductCodes.GetClassicVariants();
                CanSelectProduct = true;
            }
            else if (ApplicationData.ProductCode == "CHD")
            {
                ProductCodeFilter = ProductCodes.GetClassicHDVariants();
                CanSelectProduct = false;
            }
            else if (ApplicationData.ProductCode == "C64")
            {
                ProductCodeFilter = ProductCodes.GetClassic64Variants();
                CanSelectProduct = false;
            }
            else if (ApplicationData.ProductCode == "NHD")
            {
                ProductCodeFilter = ProductCodes.GetNeoHDVariants();
                CanSelectProduct = true;
                AdvancedSetting.ProductCode = ApplicationData.TempProductCode;
                return;
            }
            AdvancedSetting.ProductCode = ApplicationData.ProductCode;
        }

        /// <summary>
        /// Only the "login" option is handled. The password must equal the current local date
        /// formatted as yyyyMMdd with the invariant culture; a mismatch shows an error only when
        /// something was typed.
        /// </summary>
        private void SelectOption(string option)
        {
            if (option == "login")
            {
                if (DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).Equals(Password))
                {
                    PasswordScreenVisibility = false;
                    AdvancedScreenVisibility = true;
                }
                else if (!string.IsNullOrEmpty(Password))
                {
                    IncorrectPassword = Localizer.GetText("INCORRECT_PASSWORD");
                }
            }
        }

        public override bool InTransaction
        {
            get
            {
                try
                {
                    // A change in Glare counts at once. Otherwise, any difference in the other
                    // five values, or between AdvancedSetting.ProductCode and the on-screen
                    // ProductCode, counts as pending. Exceptions, such as one from a null
                    // snapshot, are logged and read as no change.
                    return AdvancedSetting.Glare.Equals(OldAdvancedSetting.Glare) ? !AdvancedSetting.Artifact.Equals(OldAdvancedSetting.Artifact) || !AdvancedSetting.SaturatedDisk.Equals(OldAdvancedSetting.SaturatedDisk) || !AdvancedSetting.Uniformity.Equals(OldAdvancedSetting.Uniformity) || !AdvancedSetting.Darkness.Equals(OldAdvancedSetting.Darkness) || !AdvancedSetting.Normal.Equals(OldAdvancedSetting.Normal) || !AdvancedSetting.ProductCode.Equals(ProductCode) : true;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the data", ex);
                    return false;
                }
            }

            // Writes are ignored; the state comes only from the comparison with the snapshot.
            set { }
        }

        /// <summary>
        /// Sets the six thresholds back to fixed values and raises AdvancedSetting, so bindings to
        /// the model's members refresh.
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
        }

        private void SaveSettings()
        {
            // Saves only when InTransaction finds a difference.
            if (InTransaction)
            {
                EndEdit();
                InTransaction = false;
            }
        }

        public override void BeginEdit()
        {
            OldAdvancedSetting = AdvancedSetting.Clone();
        }

        public override void EndEdit()
        {
            // Copies the chosen code into both the model and ApplicationData.TempProductCode,
            // saves under the "advanced" key, and reloads. ApplicationData.ProductCode follows the
            // saved code except for "NHD", which keeps its own. The new snapshot makes
            // InTransaction read false until the next edit, and then a desktop alert is shown.
            AdvancedSetting.ProductCode = ApplicationData.TempProductCode = ProductCode;
            settingsRepo.UpdateSettings<AdvancedSettingsModel>(AdvancedSetting, "advanced");
            AdvancedSetting = settingsRepo.GetAdvancedSettings();
            if (ApplicationData.ProductCode != "NHD")
            {
                ApplicationData.ProductCode = AdvancedSetting.ProductCode;
            }
            OldAdvancedSetting = AdvancedSetting.Clone();
            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("DATA_SAVED"), Localizer.GetText("IFU_restart_app"), string.Empty);
        }

        public override void CancelEdit()
        {
            // Restores a clone, so later edits cannot alter the snapshot.
            AdvancedSetting = OldAdvancedSetting.Clone();
            InTransaction = false;
        }
    }
}
