/*
 * Backs a settings screen that edits one group of remote-service options and three groups of DICOM
 * endpoint settings, all read from and written to a settings repository. The constructor loads
 * each group, replaces null strings with empty ones, and then snapshots each group so later edits
 * can be compared or reverted. Boolean properties mirror single flags on the loaded models, and
 * the load and cancel paths write their backing fields directly so those flags stay in step
 * without firing setter side effects. Two string-keyed commands start background connection checks
 * whose outcome is shown as an alert on the UI thread. InTransaction, EndEdit and CancelEdit use
 * the snapshots to detect unsaved changes, to save and re-snapshot, or to restore.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.DICM;
using Dorvetec.Trinethra.DICM.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    /// <summary>
    /// Holds the live model objects bound to the view, plus snapshot objects taken at construction
    /// and after each save that serve as the baseline for change detection and cancel.
    /// </summary>
    public class NetworkConfigurations : BaseViewModel
    {
        /// <summary>
        /// Starts false and is switched on only in LoadDhpSettings, when the product code matches a
        /// fixed value; nothing in this class switches it back off.
        /// </summary>
        public bool DhpConfigurationVisibility
        {
            get { return dhpConfigurationVisibility; }
            set
            {
                dhpConfigurationVisibility = value;
                OnPropertyChanged(nameof(DhpConfigurationVisibility));
            }
        }

        ///<summary>
        /// Gets or sets DHPConfiguration.
        ///</summary>
        public bool DhpEnabled
        {
            get { return dhpEnabled; }
            // Writes the flag through to the model and, when it is turned off, wipes the address,
            // the credentials and the two dependent options through ClearDHPSettings. The wipe
            // happens before this property's own notification, so the view sees the cleared values
            // together with the new flag.
            set
            {
                dhpEnabled = value;
                DhpSettings.EnableDHP = dhpEnabled;
                ClearDHPSettings(DhpSettings.EnableDHP);
                OnPropertyChanged(nameof(DhpEnabled));
            }
        }

        public DhpConfigurationModel DhpSettings
        {
            get { return dhpSettings; }
            set
            {
                dhpSettings = value;
                OnPropertyChanged(nameof(DhpSettings));
            }
        }

        /// <summary>
        /// Gets or sets PurgeData
        /// </summary>
        public bool PurgeDataEnabled
        {
            get { return purgeDataEnabled; }
            // Turning the option on asks the user to confirm; if they decline, ConfirmPurgeData
            // resets both the model flag and the backing field to false before OnPropertyChanged
            // fires, so the bound control reads back false. Turning it off needs no prompt.
            set
            {
                purgeDataEnabled = value;
                DhpSettings.PurgeData = purgeDataEnabled;
                if (purgeDataEnabled)
                {
                    ConfirmPurgeData(purgeDataEnabled);
                }
                OnPropertyChanged(nameof(PurgeDataEnabled));
            }
        }

        public bool LinkDicomUpload
        {
            get { return linkDicomUpload; }
            set
            {
                linkDicomUpload = value;
                // The value is mirrored onto the model because EndEdit saves the model and
                // InTransaction compares the model, not this backing field.
                DhpSettings.LinkDicomeStoreUpload = linkDicomUpload;
                OnPropertyChanged(nameof(LinkDicomUpload));
            }
        }

        public bool AutoUploadOfDicom
        {
            get { return autoUploadOfDicom; }
            set
            {
                autoUploadOfDicom = value;
                // Mirrored onto the store model for the same reason: saving and change detection
                // read the model flag.
                DicomStoreSettings.DicomAutoUpload = autoUploadOfDicom;
                OnPropertyChanged(nameof(AutoUploadOfDicom));
            }
        }

        /// <summary>
        /// Set from a licence feature check in LoadDicomSettings; it only raises a notification and
        /// does not change any model.
        /// </summary>
        public bool DicomSettingsEnabled
        {
            get { return dicomSettingsEnabled; }
            set
            {
                dicomSettingsEnabled = value;
                OnPropertyChanged(nameof(DicomSettingsEnabled));
            }
        }

        public DicomStoreModel DicomStoreSettings
        {
            get { return dicomStoreSettings; }
            set
            {
                dicomStoreSettings = value;
                OnPropertyChanged(nameof(DicomStoreSettings));
            }
        }

        public DicomWorklistModel DicomWorklistSettings
        {
            get { return dicomWorklistSettings; }
            set
            {
                dicomWorklistSettings = value;
                OnPropertyChanged(nameof(DicomWorklistSettings));
            }
        }

        public DicomPrintModel DicomPrintSettings
        {
            get { return dicomPrintSettings; }
            set
            {
                dicomPrintSettings = value;
                OnPropertyChanged(nameof(DicomPrintSettings));
            }
        }

        /// <summary>
        /// Result text of the latest DICOM verify call, shared by the store and worklist tests;
        /// each test clears it before starting so that an earlier success is not reused.
        /// </summary>
        string res;

        /// <summary>
        /// Response of the latest ping or authentication request, written by the background task
        /// and read by its continuation; both checks share this one field.
        /// </summary>
        WebResponseCode resp;

        protected ISettingsRepository settingRepo;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Baseline copies used by InTransaction for comparison and by CancelEdit for restoring;
        /// assigned in BeginEdit and refreshed in EndEdit.
        /// </summary>
        DhpConfigurationModel OldDhpSettings;
        DicomStoreModel OldDicomStoreSettings;
        DicomWorklistModel OldDicomWorklistSettings;
        DicomPrintModel OldDicomPrintSettings;

        bool dhpConfigurationVisibility;

        bool dhpEnabled;
        DhpConfigurationModel dhpSettings;

        bool purgeDataEnabled;
        bool linkDicomUpload;
        bool autoUploadOfDicom;

        bool dicomSettingsEnabled;
        DicomStoreModel dicomStoreSettings;
        DicomWorklistModel dicomWorklistSettings;
        DicomPrintModel dicomPrintSettings;

        string _title;
        public RelayCommand<string> AuthenticateCommand { get; set; }

        public RelayCommand<string> TestConnectionCommand { get; set; }

        /// <summary>
        /// Order matters: the repository must be resolved before the loads, and BeginEdit must run
        /// after both loads because it calls Clone on the models they assign.
        /// </summary>
        public NetworkConfigurations()
        {
            settingRepo = Resolver.Resolve<ISettingsRepository>();
            AuthenticateCommand = new RelayCommand<string>(Authenticate);
            TestConnectionCommand = new RelayCommand<string>(TestDicomConnection);
            LoadDhpSettings();
            LoadDicomSettings();
            BeginEdit();
        }

        private void LoadDhpSettings()
        {
            // String fields are normalised to empty so that the Equals calls in InTransaction,
            // which are made on the live values, have non-null targets.
            DhpSettings = settingRepo.GetDhpSettings();
            if (DhpSettings != null)
            {
                DhpSettings.Address = DhpSettings.Address == null ? string.Empty : DhpSettings.Address;
                DhpSettings.UserName = DhpSettings.UserName == null ? string.Empty : DhpSettings.UserName;
                DhpSettings.Password = DhpSettings.Password == null ? string.Empty : DhpSettings.Password;
            }
            // Backing fields are written directly instead of through the setters, so loading
            // neither triggers the clear-on-disable logic nor shows the purge confirmation.
            dhpEnabled = DhpSettings.EnableDHP;
            linkDicomUpload = DhpSettings.LinkDicomeStoreUpload;
            purgeDataEnabled = DhpSettings.PurgeData;

            // The section's visibility depends only on this product code check.
            if (ApplicationData.ProductCode == "NHD")
                DhpConfigurationVisibility = true;
        }

        /// <summary>
        /// Method to clear DHP Settings, when the EnableDHP is unchecked
        /// </summary>
        /// <param name="enableDHP"></param>
        private void ClearDHPSettings(bool enableDHP)
        {
            // Only the disable path does anything; enabling keeps whatever values are present.
            // Setting PurgeDataEnabled and LinkDicomUpload to false goes through their setters,
            // which keeps fields and model flags aligned, and no confirmation is shown because the
            // value is false.
            if (!enableDHP)
            {
                DhpSettings.Address = string.Empty;
                DhpSettings.UserName = string.Empty;
                DhpSettings.Password = string.Empty;
                DhpSettings.LinkDicomeStoreUpload = false;
                DhpSettings.PurgeData = false;
                PurgeDataEnabled = false;
                LinkDicomUpload = false;
                // Raised for the whole model so that bindings to its individual fields refresh
                // after the direct edits above.
                OnPropertyChanged(nameof(DhpSettings));
            }
        }

        /// <summary>
        /// Check Ping Or Authentication Status
        /// </summary>
        /// <param name="obj"></param>
        private void Authenticate(string obj)
        {
            // The command parameter selects the check; any other string does nothing.
            switch (obj)
            {
                case "ping":
                    CheckPingStatus();
                    break;

                case "authenticate":
                    CheckAuthenticationStatus();
                    break;
            }
        }

        /// <summary>
        /// Check Ping Status
        /// </summary>
        private void CheckPingStatus()
        {
            // Checked before any network work starts; an empty address shows a prompt and returns
            // at once.
            if (DhpSettings.Address == null || DhpSettings.Address == string.Empty)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ENTER_ADDRESS"), "");
                return;
            }

            // The request runs on a pool thread, and the continuation runs once it completes.
            // Alerts are marshalled through the dispatcher because WPF UI must be touched on its
            // own thread.
            Task.Run(async () =>
            {
                resp = await DorvetecCareInteractions.Ping(DhpSettings.Address);

            }).ContinueWith(tcs =>
            {
                // A faulted task or any code other than Success is reported as unsuccessful.
                if (!tcs.IsFaulted && resp == WebResponseCode.Success)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("PING_SUCCESSFUL"), "");
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("PING_UNSUCCESSFUL"), "");
                    }));
                }

            });
        }

        /// <summary>
        /// Check Authentication Status
        /// </summary>
        private void CheckAuthenticationStatus()
        {
            // Address, user name and password must all be non-empty before the request is sent.
            if (DhpSettings.Address == null ||
                DhpSettings.UserName == null ||
                DhpSettings.Password == null ||
                DhpSettings.Address == string.Empty ||
                DhpSettings.UserName == string.Empty ||
                DhpSettings.Password == string.Empty)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ENTER_FIELDS"), "");
                return;
            }

            Task.Run(async () =>
            {
                resp = await DorvetecCareInteractions.Authenticate(DhpSettings.Address, DhpSettings.UserName, DhpSettings.Password);

            }).ContinueWith(tcs =>
            {
                // The alert is chosen from the shared response field that the background request
                // filled in.
                if (resp == WebResponseCode.Success)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("AUTHENTICATION_SUCCESSFUL"), "");
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("AUTHENTICATION_UNSUCCESSFUL"), "");
                    }));
                }
            });
        }

        /// <summary>
        /// Function to ask the user whether to purge or not
        /// </summary>
        /// <param name="purgeData"></param>
        private void ConfirmPurgeData(bool purgeData)
        {
            // Shows a Yes/No confirmation and compares the returned int with
            // CustomDialogResult.OkOrYes; any other result is treated as No.
            int result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("PURGE_DATA_CONFIRM"), "Yes", "No");
            if (result == (int)CustomDialogResult.OkOrYes)
            {
                DhpSettings.PurgeData = true;
            }
            else
            {
                DhpSettings.PurgeData = false;
                // Writes the field, not the property, because this runs inside the
                // PurgeDataEnabled setter and would otherwise re-enter it. The caller's
                // OnPropertyChanged then publishes the false value.
                purgeDataEnabled = false;
            }
        }

        private void LoadDicomSettings()
        {
            // The licence check drives only the enabled flag; all three DICOM groups are loaded
            // either way.
            DicomSettingsEnabled = Licenser.IsFeatureActive("DC");
            initDicomStore();
            initDicomWorklist();
            initDicomPrint();
        }

        private void initDicomStore()
        {
            // Null strings become empty so that InTransaction can call Equals on them.
            this.DicomStoreSettings = this.settingRepo.GetDicomStoreSettings();
            if (this.DicomStoreSettings != null)
            {
                this.DicomStoreSettings.LoaclAET = this.DicomStoreSettings.LoaclAET ?? string.Empty;
                this.DicomStoreSettings.ScpAET = this.DicomStoreSettings.ScpAET ?? string.Empty;
                this.DicomStoreSettings.ScpName = this.DicomStoreSettings.ScpName ?? string.Empty;
                this.DicomStoreSettings.ScpAddress = this.DicomStoreSettings.ScpAddress ?? string.Empty;
            }
            // Goes through the setter, which writes the same value back onto the store model; no
            // dialog is tied to this property.
            this.AutoUploadOfDicom = this.DicomStoreSettings.DicomAutoUpload;
        }

        private void initDicomWorklist()
        {
            // Same normalisation as the store group, with the extra station name field.
            this.DicomWorklistSettings = this.settingRepo.GetDicomWorklistSettings();
            if (this.DicomWorklistSettings != null)
            {
                this.DicomWorklistSettings.LoaclAET = this.DicomWorklistSettings.LoaclAET ?? string.Empty;
                this.DicomWorklistSettings.StationName = this.DicomWorklistSettings.StationName ?? string.Empty;
                this.DicomWorklistSettings.ScpAET = this.DicomWorklistSettings.ScpAET ?? string.Empty;
                this.DicomWorklistSettings.ScpName = this.DicomWorklistSettings.ScpName ?? string.Empty;
                this.DicomWorklistSettings.ScpAddress = this.DicomWorklistSettings.ScpAddress ?? string.Empty;
            }
        }

        private void initDicomPrint()
        {
            // Same normalisation for the print group, which has no station name or auto-upload
            // flag.
            this.DicomPrintSettings = this.settingRepo.GetDicomPrintSettings();
            if (this.DicomPrintSettings != null)
            {
                this.DicomPrintSettings.LoaclAET = this.DicomPrintSettings.LoaclAET ?? string.Empty;
                this.DicomPrintSettings.ScpAET = this.DicomPrintSettings.ScpAET ?? string.Empty;
                this.DicomPrintSettings.ScpName = this.DicomPrintSettings.ScpName ?? string.Empty;
                this.DicomPrintSettings.ScpAddress = this.DicomPrintSettings.ScpAddress ?? string.Empty;
            }
        }

        /// <summary>
        /// Dispatches on the command parameter; values it does not recognise do nothing.
        /// </summary>
        private void TestDicomConnection(string obj)
        {
            switch (obj)
            {
                case "testdicomstore":
                    TestDicomStoreConnection();
                    break;

                case "testdicomworklist":
                    TestDicomWorklistConnection();
                    break;

                case "testdicomprint":
                    TestDicomPrintConnection();
                    break;
            }
        }

        private void TestDicomStoreConnection()
        {
            try
            {
                // Cleared first so the continuation cannot see a previous test's result.
                this.res = string.Empty;
                // The remote peer is described by AE title, address and port, while the local side
                // supplies only its AE title.
                DicmServiceClass scp = new DicmServiceClass
                {
                    AET = this.DicomStoreSettings.ScpAET,
                    IP = this.DicomStoreSettings.ScpAddress,
                    Port = this.DicomStoreSettings.ScpPort
                };
                DicmServiceClass me = new DicmServiceClass
                {
                    AET = this.DicomStoreSettings.LoaclAET
                };
                // Success is recognised only by the exact string "Success". If Verify throws, the
                // task faults, res stays empty and the failure alert is shown.
                Task.Run(async () =>
                {
                    string resp = await DIMSE.Verify(scp, me);
                    this.res = resp;
                }).ContinueWith(tcs =>
                {
                    if (this.res == "Success")
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ECHO_SUCCESS"), string.Empty);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ECHO_UNSUCCESS"), string.Empty);
                        }));
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches only exceptions thrown while building the descriptions and scheduling
                // the task; a failure inside the background call never reaches this handler and
                // shows up as the failure alert instead.
                Logger.LogError("error in verifying dicom store echo", ex);
            }
        }

        /// <summary>
        /// Same flow as the store test, using the worklist settings.
        /// </summary>
        private void TestDicomWorklistConnection()
        {
            try
            {
                this.res = string.Empty;
                DicmServiceClass scp = new DicmServiceClass
                {
                    AET = this.DicomWorklistSettings.ScpAET,
                    IP = this.DicomWorklistSettings.ScpAddress,
                    Port = this.DicomWorklistSettings.ScpPort
                };
                DicmServiceClass me = new DicmServiceClass
                {
                    AET = this.DicomWorklistSettings.LoaclAET
                };
                Task.Run(async () =>
                {
                    string resp = await DIMSE.Verify(scp, me);
                    this.res = resp;
                }).ContinueWith(tcs =>
                {
                    if (this.res == "Success")
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ECHO_SUCCESS"), string.Empty);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ECHO_UNSUCCESS"), string.Empty);
                        }));
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError("error in verifying dicom worklist echo", ex);
            }
        }

        /// <summary>
        /// Builds the remote and local descriptions from the print settings, in the same form as
        /// the other two tests.
        /// </summary>
        private void TestDicomPrintConnection()
        {
            try
            {
                this.res = string.Empty;
                DicmServiceClass scp = new DicmServiceClass();
                scp.AET = this.DicomPrintSettings.ScpAET;
                scp.IP = this.DicomPrintSettings.ScpAddress;
                scp.Port = this.DicomPrintSettings.ScpPort;
                DicmServiceClass me = new DicmServiceClass();
                me.AET = this.DicomPrintSettings.LoaclAET;
            }
            catch (Exception ex)
            {
                Logger.LogError("error in verifying dicom print echo", ex);
            }
        }

        /// <summary>
        /// Check To See If Cancel Changes Or Not
        /// </summary>
        public override bool InTransaction
        {
            set
            {
            }
            get
            {
                try
                {
                    // True when any compared field of the four live models differs from its
                    // snapshot. Example: changing the store ScpPort from 104 to 105 makes that one
                    // term true, so the whole result is true. Strings are compared with Equals on
                    // the live value, which is why loading replaces nulls with empty strings.
                    return (!this.DhpSettings.EnableDHP.Equals(this.OldDhpSettings.EnableDHP) ||
                        !this.DhpSettings.Address.Equals(this.OldDhpSettings.Address) ||
                        !this.DhpSettings.UserName.Equals(this.OldDhpSettings.UserName) ||
                        !this.DhpSettings.Password.Equals(this.OldDhpSettings.Password) ||
                        !this.DhpSettings.LinkDicomeStoreUpload.Equals(this.OldDhpSettings.LinkDicomeStoreUpload) ||
                        !this.DhpSettings.PurgeData.Equals(this.OldDhpSettings.PurgeData) ||
                        !this.DicomStoreSettings.LoaclAET.Equals(this.OldDicomStoreSettings.LoaclAET) ||
                        !this.DicomStoreSettings.ScpAET.Equals(this.OldDicomStoreSettings.ScpAET) ||
                        !this.DicomStoreSettings.ScpName.Equals(this.OldDicomStoreSettings.ScpName) ||
                        !this.DicomStoreSettings.ScpAddress.Equals(this.OldDicomStoreSettings.ScpAddress) ||
                        !this.DicomStoreSettings.LocalPort.Equals(this.OldDicomStoreSettings.LocalPort) ||
                        !this.DicomStoreSettings.ScpPort.Equals(this.OldDicomStoreSettings.ScpPort) ||
                        !this.DicomStoreSettings.DicomAutoUpload.Equals(this.OldDicomStoreSettings.DicomAutoUpload) ||
                        !this.DicomWorklistSettings.LoaclAET.Equals(this.OldDicomWorklistSettings.LoaclAET) ||
                        !this.DicomWorklistSettings.StationName.Equals(this.OldDicomWorklistSettings.StationName) ||
                        !this.DicomWorklistSettings.ScpAET.Equals(this.OldDicomWorklistSettings.ScpAET) ||
                        !this.DicomWorklistSettings.ScpName.Equals(this.OldDicomWorklistSettings.ScpName) ||
                        !this.DicomWorklistSettings.ScpAddress.Equals(this.OldDicomWorklistSettings.ScpAddress) ||
                        !this.DicomWorklistSettings.LocalPort.Equals(this.OldDicomWorklistSettings.LocalPort) ||
                        !this.DicomWorklistSettings.ScpPort.Equals(this.OldDicomWorklistSettings.ScpPort) ||
                        !this.DicomPrintSettings.LoaclAET.Equals(this.OldDicomPrintSettings.LoaclAET) ||
                        !this.DicomPrintSettings.ScpAET.Equals(this.OldDicomPrintSettings.ScpAET) ||
                        !this.DicomPrintSettings.ScpName.Equals(this.OldDicomPrintSettings.ScpName) ||
                        !this.DicomPrintSettings.ScpAddress.Equals(this.OldDicomPrintSettings.ScpAddress) ||
                        !this.DicomPrintSettings.LocalPort.Equals(this.OldDicomPrintSettings.LocalPort) ||
                        !this.DicomPrintSettings.ScpPort.Equals(this.OldDicomPrintSettings.ScpPort));
                }
                catch (Exception ex)
                {
                    // Any exception, such as a null live string or a missing snapshot, is logged
                    // and treated as no pending change.
                    Logger.LogError("error exiting networkconfiguration data", ex);
                    return false;
                }
            }
        }

        public override void BeginEdit()
        {
            // Must run after the models are loaded, since it calls Clone on each of them.
            this.OldDhpSettings = this.DhpSettings.Clone();
            this.OldDicomStoreSettings = this.DicomStoreSettings.Clone();
            this.OldDicomWorklistSettings = this.DicomWorklistSettings.Clone();
            this.OldDicomPrintSettings = this.DicomPrintSettings.Clone();
        }

        /// <summary>
        /// Saving All Edited
        /// </summary>
        public override void EndEdit()
        {
            // Saves each group under its own key, reloads from the repository so the screen shows
            // what was stored, and then re-snapshots so that InTransaction reports no change right
            // after a save.
            this.settingRepo.UpdateSettings<DhpConfigurationModel>(this.DhpSettings, "dhpsettings");
            this.settingRepo.UpdateSettings<DicomStoreModel>(this.DicomStoreSettings, "dicomstoresettings");
            this.settingRepo.UpdateSettings<DicomWorklistModel>(this.DicomWorklistSettings, "dicomworklistsettings");
            this.settingRepo.UpdateSettings<DicomPrintModel>(this.DicomPrintSettings, "dicomprintsettings");
            this.DhpSettings = this.settingRepo.GetDhpSettings();
            this.DicomStoreSettings = this.settingRepo.GetDicomStoreSettings();
            this.DicomWorklistSettings = this.settingRepo.GetDicomWorklistSettings();
            this.DicomPrintSettings = this.settingRepo.GetDicomPrintSettings();
            this.OldDhpSettings = this.DhpSettings.Clone();
            this.OldDicomStoreSettings = this.DicomStoreSettings.Clone();
            this.OldDicomWorklistSettings = this.DicomWorklistSettings.Clone();
            this.OldDicomPrintSettings = this.DicomPrintSettings.Clone();
        }
        /// <summary>
        /// Back To Normal If It Was Not In Transaction
        /// </summary>
        public override void CancelEdit()
        {
            // Restores the models from Clone results of the snapshots rather than from the
            // snapshot objects, so the baseline objects are never bound to the view.
            this.DhpSettings = this.OldDhpSettings.Clone();
            this.DicomStoreSettings = this.OldDicomStoreSettings.Clone();
            this.DicomWorklistSettings = this.OldDicomWorklistSettings.Clone();
            this.DicomPrintSettings = this.OldDicomPrintSettings.Clone();
            // Backing fields are written directly so the setters' side effects, clearing on
            // disable and the purge confirmation, do not run during a revert; the notifications
            // below then refresh the bound controls.
            dhpEnabled = DhpSettings.EnableDHP;
            purgeDataEnabled = DhpSettings.PurgeData;
            linkDicomUpload = DhpSettings.LinkDicomeStoreUpload;
            autoUploadOfDicom = DicomStoreSettings.DicomAutoUpload;
            OnPropertyChanged(nameof(DhpEnabled));
            OnPropertyChanged(nameof(PurgeDataEnabled));
            OnPropertyChanged(nameof(LinkDicomUpload));
            OnPropertyChanged(nameof(AutoUploadOfDicom));
            this.InTransaction = false;
        }
    }
}
