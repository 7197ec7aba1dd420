/*
 * Backs the service-engineer settings page, which stays behind a password screen until
 * SelectOption accepts the entered text. It holds image-quality thresholds and a product code in
 * AdvancedSetting, loaded from the settings repository, and keeps a cloned snapshot in
 * OldAdvancedSetting. InTransaction compares the live values with the snapshot, and the
 * ProductCode property with the stored code, to tell whether anything changed. SaveSettings calls
 * EndEdit to persist and re-snapshot, CancelEdit restores the snapshot, and ResetIqaValues writes
 * default thresholds. A further command asks the connected camera to save its user set on a
 * background thread.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    /// <summary>
    /// Advanced setting view model
    /// </summary>
    public class Advanced : BaseViewModel
    {
        protected ISettingsRepository settingsRepo;
        private AdvancedSettingsModel OldAdvancedSetting;
        private bool canSelectProduct;

        /// <summary>
        /// Gets or sets Can select product
        /// </summary>
        public bool CanSelectProduct
        {
            get
            {
                return canSelectProduct;
            }
            set
            {
                canSelectProduct = value;
                OnPropertyChanged("CanSelectProduct");
            }
        }

        private AdvancedSettingsModel advancedSetting;

        /// <summary>
        /// Gets and Sets advancedSetting
        /// </summary>
        public AdvancedSettingsModel AdvancedSetting
        {
            get
            {
                return advancedSetting;
            }
            set
            {
                advancedSetting = value;
                OnPropertyChanged("AdvancedSetting");
            }
        }

        private bool advancedScreenVisibility;

        /// <summary>
        /// Gets or Sets AdvancedScreenVisibility
        /// </summary>
        public bool AdvancedScreenVisibility
        {
            get
            {
                return advancedScreenVisibility;
            }
            set
            {
                advancedScreenVisibility = value;
                OnPropertyChanged("AdvancedScreenVisibility");
            }
        }
        private bool passwordScreenVisibility = true;

        /// <summary>
        /// Gets or Sets PasswordScreenVisibility
        /// </summary>
        public bool PasswordScreenVisibility
        {
            get
            {
                return passwordScreenVisibility;
            }
            set
            {
                passwordScreenVisibility = value;
                OnPropertyChanged("PasswordScreenVisibility");
            }
        }
        private string password;

        /// <summary>
        /// Gets and Sets Password
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                // Clearing the password also clears the incorrect-password message, so an emptied
                // box shows no stale error.
                if (string.IsNullOrEmpty(Password))
                {
                    IncorrectPassword = string.Empty;
                }
                OnPropertyChanged("Password");
            }
        }
        private string incorrectPassword;

        /// <summary>
        /// Gets and Sets IncorrectPassword
        /// </summary>
        public string IncorrectPassword
        {
            get
            {
                return incorrectPassword;
            }
            set
            {
                incorrectPassword = value;
                OnPropertyChanged("IncorrectPassword");
            }
        }
        private string productCode;

        /// <summary>
        /// Gets and Sets productcode
        /// </summary>
        public string ProductCode
        {
            get
            {
                return productCode;
            }
            set
            {
                productCode = value;
                OnPropertyChanged("ProductCode");
            }
        }

        /// <summary>
        /// Filled once by AddProdCodeToAdvFilter with the variants offered for the running product
        /// code; it stays null for codes that method does not list.
        /// </summary>
        public IList<string> ProductCodeFilter { get; set; }

        /// <summary>
        /// Gets and sets Password Command
        /// </summary>
        public RelayCommand<string> PasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets SaveSettingsCommand
        /// </summary>
        public RelayCommand SaveSettingsCommand { get; private set; }

        /// <summary>
        /// Gets and Sets ResetCommand
        /// </summary>
        public RelayCommand ResetCommand { get; private set; }

        /// <summary>
        /// Gets and Sets LoadCameraSettingsCommand
        /// </summary>
        public RelayCommand LoadCameraSettingsCommand { get; private set; }

        public Advanced()
        {
            // The repository must be resolved before AdvancedSetting is loaded below.
            settingsRepo = Resolver.Resolve<ISettingsRepository>();

            PasswordCommand = new RelayCommand<string>(SelectOption);
            SaveSettingsCommand = new RelayCommand(SaveSettings);
            ResetCommand = new RelayCommand(ResetIqaValues);
            LoadCameraSettingsCommand = new RelayCommand(LoadCameraSettings);

            AdvancedSetting = settingsRepo.GetAdvancedSettings();
            // Must follow loading because it writes AdvancedSetting.ProductCode, and must precede
            // BeginEdit so the snapshot already holds that adjusted code; otherwise InTransaction
            // would report a change right after opening.
            AddProdCodeToAdvFilter();
            BeginEdit();

            PasswordScreenVisibility = true;
            // For NHD the selected code comes from TempProductCode, otherwise from the stored
            // settings. In both cases it equals AdvancedSetting.ProductCode as set above, so
            // InTransaction starts false.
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
        /// To load camera set up file
        /// </summary>
        private async void LoadCameraSettings()
        {
            try
            {
                if (ApplicationData.IsDeviceConnected)
                {
                    // When no camera object exists the command does nothing and shows no alert.
                    if (ApplicationManager.cam != null)
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        // Starts at 100 so that if Set throws, the continuation, which also runs
                        // for a faulted task, sees a non-zero value and shows the unsuccessful
                        // message.
                        int res = 100;
                        await Task.Run(() =>
                        {
                            res = ApplicationManager.cam.Set("saveUserSet", null);
                        }).ContinueWith(t =>
                        {
                            Logger.LogInfo("Successfully loaded camera settings to camera ");
                            // The continuation runs off the UI thread, so the message box and
                            // cursor reset are marshalled through the dispatcher; a result of 0
                            // means success, any other value failure.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (res == 0)
                                {
                                    MessageBox.Show(Localizer.GetText("CAMERA_LOAD_SUCCESS"), Localizer.GetText("MESSAGE"), MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    MessageBox.Show(Localizer.GetText("CAMERA_LOAD_UNSUCCESS"), Localizer.GetText("MESSAGE"), MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            });
                        });
                    }
                }
                else
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DEVICE_NOT_CONNECTED"), "");
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                Logger.LogError("Error while loading camera CSET file in service engineer screen", ex);
            }
        }

        /// <summary>
        /// Adds product code to advance setting filter
        /// </summary>
        private void AddProdCodeToAdvFilter()
        {
            // The three classic codes share one variant list and allow choosing a product, CHD and
            // C64 get their own lists with selection disabled, and NHD allows selection with the
            // code taken from TempProductCode. For any code not listed here the filter stays unset
            // and the stored code is simply replaced by the running one.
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
                // Returns early so the NHD variant is not overwritten by the line after this
                // block.
                AdvancedSetting.ProductCode = ApplicationData.TempProductCode;
                return;
            }
            AdvancedSetting.ProductCode = ApplicationData.ProductCode;
        }

        /// <summary>
        /// Handles options selected on the password screen
        /// </summary>
        /// <param name="option">option selected from UI</param>
        private void SelectOption(string option)
        {
            switch (option)
            {
                case "login":
                    // The password is compared with the current local date formatted yyyyMMdd
                    // using the invariant culture; on a match the password screen hides and the
                    // advanced screen shows. An empty entry sets no error text, and any option
                    // other than "login" does nothing.
                    if (DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).Equals(Password))
                    {
                        PasswordScreenVisibility = false;
                        AdvancedScreenVisibility = true;
                    }
                    else if (!string.IsNullOrEmpty(Password))
                    {
                        IncorrectPassword = Localizer.GetText("INCORRECT_PASSWORD");
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets or sets in transaction based on any changes done
        /// </summary>
        public override bool InTransaction
        {
            get
            {
                try
                {
                    // Any difference in the six thresholds returns true; only when all six match
                    // is the product code compared, and a differing code also returns true. A
                    // throw, for example from a null snapshot or product code, is logged and
                    // reported as no change.
                    bool returnVal = ((AdvancedSetting.Glare.Equals(OldAdvancedSetting.Glare)) && (AdvancedSetting.Artifact.Equals(OldAdvancedSetting.Artifact)) && (AdvancedSetting.SaturatedDisk.Equals(OldAdvancedSetting.SaturatedDisk))
                        && (AdvancedSetting.Uniformity.Equals(OldAdvancedSetting.Uniformity)) && (AdvancedSetting.Darkness.Equals(OldAdvancedSetting.Darkness)) && (AdvancedSetting.Normal.Equals(OldAdvancedSetting.Normal))) ?
                        ((AdvancedSetting.ProductCode.Equals(ProductCode)) ? false : true) : true;
                    return returnVal;
                }
                catch (Exception ex)
                {
                    Loging.Logger.LogError("error exiting the data", ex);
                    return false;
                }
            }
            // Assignments are ignored; the value is always recomputed from the snapshot, so it
            // reads false again once EndEdit has refreshed the snapshot.
            set
            {
            }
        }

        /// <summary>
        /// Restores default values of uniformity
        /// </summary>
        private void ResetIqaValues()
        {
            AdvancedSetting.Glare = 0.46;
            AdvancedSetting.Artifact = 0.41;
            AdvancedSetting.SaturatedDisk = 0.28;
            AdvancedSetting.Uniformity = 0.47;
            AdvancedSetting.Darkness = 0.72;
            AdvancedSetting.Normal = 0.46;
            // Raising the change for the whole AdvancedSetting makes bindings re-read the six
            // values; these defaults are not saved until EndEdit runs.
            OnPropertyChanged("AdvancedSetting");
        }

        /// <summary>
        /// Saves settings on clicking save
        /// </summary>
        private void SaveSettings()
        {
            // Only persists when something differs from the snapshot.
            if (InTransaction)
            {
                EndEdit();
                InTransaction = false;
            }
        }

        /// <summary>
        /// Begin edit
        /// </summary>
        public override void BeginEdit()
        {
            OldAdvancedSetting = AdvancedSetting.Clone();
        }

        /// <summary>
        /// End edit
        /// </summary>
        public override void EndEdit()
        {
            // The selected code goes both into the stored settings and into TempProductCode, which
            // the About page reads for NHD product naming.
            AdvancedSetting.ProductCode = ApplicationData.TempProductCode = ProductCode;
            settingsRepo.UpdateSettings<AdvancedSettingsModel>(AdvancedSetting, "advanced");

            // Reloading after the update means the page shows what the repository actually stored.
            AdvancedSetting = settingsRepo.GetAdvancedSettings();
            // For NHD the running product code is kept and only TempProductCode carries the chosen
            // variant; for any other code the running code switches to the saved one. The alert
            // below asks for a restart.
            if (ApplicationData.ProductCode != "NHD")
            {
                ApplicationData.ProductCode = AdvancedSetting.ProductCode;
            }
            OldAdvancedSetting = AdvancedSetting.Clone();
            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("DATA_SAVED"), Localizer.GetText("IFU_restart_app"), string.Empty);
        }

        /// <summary>
        /// Cancel edit
        /// </summary>
        public override void CancelEdit()
        {
            // Restores the thresholds and stored code from a fresh clone, so the snapshot itself
            // is never shared with the live object; the ProductCode property is not reset here.
            AdvancedSetting = OldAdvancedSetting.Clone();
            InTransaction = false;
        }
    }
}
