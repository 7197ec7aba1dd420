/*
 * Starts the application. It reads the license and the app config, and may run a one-time SQL
 * maintenance script. It may offer an update, then prepares the database and repositories. It sets
 * the product code, the image buffers and the player, and registers the view models for
 * navigation. Finally it merges the XAML resource dictionary that maps view models to views.
 * Initialize is the only entry, and its steps run in a fixed order: the launch type comes from the
 * license and is passed to upgrade checking, data loading, page registration and view mapping.
 */
using Dorvetec.Trinethra.BIO;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance.Migrations;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.BIO.ViewModels;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.VM.ViewModels;
using Dorvetec.Trinethra.VM.ViewModels.EMR;
using Dorvetec.Trinethra.VM.ViewModels.Reports;
using Dorvetec.Trinethra.VM.ViewModels.Settings;
using Dorvetec.Trinethra.VM.ViewModels.TeleMode;
using Microsoft.Win32;
using Dorvetec.Trinethra.Resources;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Threading;
using UploadImages = Dorvetec.Trinethra.UI.ImageTools.ViewModels.UploadImages;
using Settings = Dorvetec.Trinethra.VM.ViewModels.Settings.Settings;
using NetworkConfigurations = Dorvetec.Trinethra.VM.ViewModels.Settings.NetworkConfigurations;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Dorvetec.Trinethra.UI.ImageTools;
using Dorvetec.Trinethra.Base;

namespace Dorvetec.Trinethra.App
{
    /// <summary>
    /// Static launcher with no state of its own; it writes shared values into ApplicationData,
    /// Resolver and ApplicationManager, which the rest of the application reads after Initialize
    /// returns true.
    /// </summary>
    public static class AppLauncher
    {
        /// <summary>
        /// Entry point to the application. Intializes every services.
        /// </summary>
        public static bool Initialize(string product)
        {
            // Returns false when licensing stops the launch, and true once every service has been
            // set up; launchType starts as EvalMode and is replaced by GetLaunchType on both
            // license paths.
            Logger.LogInfo("Launching the application");
            LicenseType launchType = LicenseType.EvalMode;
            // A mock license skips all license file checks below and enables features through
            // Licenser.MockFeatures instead.
            bool Mocklicense = GetMockLicense();
            // Convert.ToBoolean treats a missing SqlChanges setting as false, so the maintenance
            // step only runs when the key is present and reads "true".
            bool isSqlChangesToBeDone = Convert.ToBoolean(ConfigurationManager.AppSettings["SqlChanges"]);
            if (isSqlChangesToBeDone)
            {
                DoNecessaryChanges(product);
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // The flag is written back as "false" to the executable's config and the section
                // is refreshed, so the maintenance script runs once and later reads in this
                // process already see the new value.
                config.AppSettings.Settings["SqlChanges"].Value = "false";
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            if (!Mocklicense)
            {
                // ProcessLicense has already shown its own message, activation window or shutdown
                // request, so false is returned without further work.
                if (!ProcessLicense(product))
                    return false;
                launchType = GetLaunchType();
                // With a real license, EvalMode means the license type and the command-line mode
                // do not match (see GetLaunchType), and the launch is refused.
                if (launchType == LicenseType.EvalMode)
                {
                    ShowMessage(Localizer.GetText("WRONG_APPLICATON_LAUNCH"));
                    System.Windows.Application.Current.Shutdown();
                    return false;
                }
            }
            else
            {
                Licenser.MockFeatures();
                launchType = GetLaunchType();
            }
            // Upgrade problems must not block startup, so any exception from the upgrade check is
            // only logged and the launch goes on.
            try
            {
                CheckUpgrade(launchType, product);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while checking for upgrades", ex);
            }

            // Set before LoadDataForLaunch and ConfigureProduct; ConfigureProduct may later
            // replace it with the stored product code.
            ApplicationData.ProductCode = "VPD";
            // Must run before ConfigureProduct, which resolves ISettingsRepository and reads
            // ApplicationData.IsOem; both are set up here.
            LoadDataForLaunch(launchType);
            ConfigureProduct();
            Dorvetec.Trinethra.Web.DorvetecSmartInteractions.Init();
            RegisterPlayer();


            // Pages are registered before the data-context mapping dictionary is merged, and both
            // depend on the same launch type.
            RegisterPages(launchType);
            // The UI assembly name is built from "BIO", so the mapping XAML is always loaded from
            // the Dorvetec.Trinethra.UI.BIO assembly.
            MapPages(launchType, "BIO");
            ImageToolsUtil.VlcVideoObjectCreation();
            Logger.LogInfo("Software version: " + ImageUtil.GetVersionNumber());
            Logger.LogInfo(product + " buffers are initialized");
            return true;
        }

        /// <summary>
        /// Reads the encrypted MockLicense app setting, decrypts it and parses it as a bool. A
        /// missing key, a failed decryption or text that is not "true"/"false" throws, which is
        /// logged and gives false, so the real license path is the default.
        /// </summary>
        private static bool GetMockLicense()
        {
            try
            {
                var s = ConfigurationManager.AppSettings["MockLicense"].ToString();
                return Convert.ToBoolean(LicenseKeyGenerator.Decrypt(s));
            }
            catch (Exception e)
            {
                Logger.LogError("Error while decrypting mock license value from app config file", e);
                return false;
            }
        }

        private static void GetSqlServerInstanceName()
        {
            string[] sqlServerInstanceNames = (string[])Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server").GetValue("InstalledInstances");
            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["TrinethraConnectionString"].ConnectionString);
            connectionString.DataSource = @"MYSQLEXPRESS";
            connectionString.Values.ToString();
            var insName = sqlServerInstanceNames[0];
            string conString = ConfigurationManager.ConnectionStrings["TrinethraConnectionString"].ConnectionString;
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings.Remove(@".\SQLEXPRESS");
            config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(@".\SQLEXPRESS",$"instanceName.\\SQLEXPRESS"));
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>
        /// Runs the one-time maintenance step requested by the SqlChanges setting; its only step is
        /// the SQL login script below.
        /// </summary>
        private static void DoNecessaryChanges(string product)
        {
            Modify_sa_login_password(product);
        }

        /// <summary>
        /// Looks for a batch script in dependencies\sql\fixes under the installation folder from
        /// the registry, and starts it hidden without waiting for it to finish. If the folder is
        /// absent, nothing happens. Start errors are logged and do not stop the launch.
        /// </summary>
        private static void Modify_sa_login_password(string product)
        {
            try
            {
                string path = GetInstallationPath(product);
                string dependenceFolder = path + Path.DirectorySeparatorChar + $@"dependencies\sql\fixes";
                if (Directory.Exists(dependenceFolder))
                {
                    string fileName = dependenceFolder + Path.DirectorySeparatorChar + "sa_password_update_pellavel.bat";
                    Process process = new Process
                    {
                        StartInfo = { Verb = "runas", UseShellExecute = false, FileName = fileName, CreateNoWindow = true }
                    };
                    process.Start();

                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during sql sa login update", ex);
            }
        }

        /// <summary>
        /// Reads the install_folder value from the product's key under HKEY_LOCAL_MACHINE\SOFTWARE
        /// in the 64-bit registry view. It returns an empty string when the key or value is absent
        /// or reading fails, so callers get a string, never null.
        /// </summary>
        public static string GetInstallationPath(string product)
        {
            try
            {
                var productRegPath = @"SOFTWARE\AlriVan\" + product;
                var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                key = key.OpenSubKey(productRegPath);

                if (key != null)
                {

                    var temp = key.GetValue("install_folder");
                    if (temp != null)
                    {
                        return temp.ToString();
                    }
                }

                return "";
            }
            catch (Exception exc)
            {
                Logger.LogError("Error while fetching installation path", exc);
                return "";
            }
        }

        /// <summary>
        /// Checks for upgrades	
        /// </summary>		
        private static void CheckUpgrade(LicenseType launchType, string product)
        {
            // Only a StandAlone launch whose license allows upgrades checks for updates; OEM and
            // evaluation launches skip the whole method.
            if (Licenser.CanAllowUpgrade(launchType) && launchType == LicenseType.StandAlone)
            {
                Logger.LogInfo("Allowed to check auto upgrade");
                Version version;
                string alertMessage = "";
                // The status decides which dialog appears; version is the available update's
                // version and may be null.
                UpgradeStatus whattodo = Upgrader.AreUpgradesAvaiable(product, out version);
                Logger.LogInfo("Auto upgrade: WhatToDo " + whattodo);
                // userChoice stays -1 unless the user accepts a dialog; only 0 starts the upgrade
                // after the switch.
                int userChoice = -1; //do-not-start upgrade
                if (version != null)
                {
                    alertMessage = version.ToString();
                    int idx = alertMessage.IndexOf('.');

                    int idx2 = alertMessage.IndexOf('.', idx + 1);

                    int idx3 = alertMessage.IndexOf('.', idx2 + 1);

                    alertMessage = alertMessage.Remove(idx3);
                }

                switch (whattodo)
                {
                    // A newer version can be downloaded: OK starts it now. No asks for
                    // confirmation and, if ShowRadConfirmWindow returns 0, discards that version.
                    // Cancel or a declined confirmation leaves things as they are until the next
                    // launch.
                    case UpgradeStatus.DownloadAvaiable:

                        using (InstallerMessageBox window = new InstallerMessageBox(String.Format(Localizer.GetText("DOWNLOAD"), alertMessage), Localizer.GetText("CONFIRM_DOWNLOAD"), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxDefaultButton.Button1, Localizer.GetText("YES"), Localizer.GetText("NO"), Localizer.GetText("NEVER"), Localizer.GetText("DOWNLOAD_YES_INFORMATION"), Localizer.GetText("DOWNLOAD_NO_INFORMATION")))
                        {
                            var result = window.ShowDialog();
                            Console.WriteLine(result);
                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                userChoice = 0;//start upgrade right now
                            }
                            else if (result == System.Windows.Forms.DialogResult.No && DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("SURE_WANT_TO_DISCARD_VERSION_FROM_DOWNLOAD"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)//do-not-download
                            {
                                //discard this version....
                                Upgrader.DiscardVersion(product, version);
                            }
                        }

                        break;
                    case UpgradeStatus.InstallerDownloadedReadyForInstallation:

                        // Before offering installation, the recorded download status is checked.
                        // "FAIL", "INPROGRESS" or an empty status means the installer is not
                        // complete, so it is deleted, the user is told to download again, and no
                        // install dialog is shown.
                        string DownloadStatus = Upgrader.CheckDownloadStatus(product);
                        if (DownloadStatus == "FAIL" || DownloadStatus == "" || DownloadStatus == "INPROGRESS")
                        {
                            try
                            {
                                Upgrader.DeleteDownloadedInstaller(product, version);
                                MessageBox.Show(Localizer.GetText("SOMETHING_WENT_WRONG_REDOWNLOAD"), "INFO", MessageBoxButton.OK, MessageBoxImage.Warning);
                                Logger.LogInfo("Something went wrong during previous Download please do download again");
                            }
                            catch (Exception exc)
                            {
                                Logger.LogError("Exception occured during delete of partial download", exc);
                            }
                            // Leaves the switch with userChoice still -1, so no upgrade starts
                            // after a bad download.
                            break;
                        }

                        // The installer is ready: OK installs now. No, once confirmed by
                        // ShowRadConfirmWindow returning 0, discards the downloaded installer.
                        using (InstallerMessageBox window = new InstallerMessageBox(String.Format(Localizer.GetText("INSTALLER"), alertMessage), Localizer.GetText("CONFIRM_INSTALL"), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxDefaultButton.Button1, Localizer.GetText("YES"), Localizer.GetText("NO"), Localizer.GetText("DISCARD"), Localizer.GetText("INSTALL_YES_INFORMATION"), Localizer.GetText("INSTALL_NO_INFORMATION")))
                        {
                            var result = window.ShowDialog();
                            Console.WriteLine(result);
                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                userChoice = 0; //start upgrade right now
                            }
                            else if (result == System.Windows.Forms.DialogResult.No && DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("SURE_WANT_TO_DISCARD_INSTALLER"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)//discard installer
                            {
                                //delete downloaded installer
                                Upgrader.DicardDownloadedInstaller(product, version);
                            }
                        }
                        break;
                    // A download already running needs no prompt and no new upgrade.
                    case UpgradeStatus.AlreadyDownloadInProgress:
                        break;
                }


                if (userChoice == 0)//user have confirmed to start upgrade
                {
                    // Passes the status on, so the upgrader knows whether to download first or to
                    // install the file already downloaded.
                    Upgrader.StartUpgrading(product, whattodo, version);
                }
            }
        }

        /// <summary>
        /// Register all pages for navigation
        /// </summary>
        public static void RegisterPages(LicenseType license)
        {
            // Each view model is registered under its own name as a BaseViewModel for navigation.
            // Oemmode launches get only these first eleven pages; every other launch type also
            // gets the patient, report, network and analysis pages in the block below.
            Resolver.Register<BaseViewModel, Home>("Home");
            Resolver.Register<BaseViewModel, Settings>("Settings");
            Resolver.Register<BaseViewModel, TeleSettingsVM>("TeleSettingsVM");
            Resolver.Register<BaseViewModel, ReviewVM>("ReviewVM");
            Resolver.Register<BaseViewModel, OemImageHistoryViewModel>("OemImageHistoryViewModel");
            Resolver.Register<BaseViewModel, Dorvetec.Trinethra.VM.ViewModels.Settings.ReportSettings>("ReportSettings");
            Resolver.Register<BaseViewModel, Imaging>("Imaging");
            Resolver.Register<BaseViewModel, Advanced>("Advanced");
            Resolver.Register<BaseViewModel, UI.BIO.ViewModels.ImagerVM>("ImagerVM");
            Resolver.Register<BaseViewModel, Service>("Service");
            Resolver.Register<BaseViewModel, MosaicVM>("MosaicVM");
            if (license != LicenseType.Oemmode)
            {
                Resolver.Register<BaseViewModel, Support>("Support");
                Resolver.Register<BaseViewModel, Details>("Details");
                Resolver.Register<BaseViewModel, ImportPatientDataVM>("ImportPatientDataVM");
                Resolver.Register<BaseViewModel, ImportWorklist>("ImportWorklist");
                Resolver.Register<BaseViewModel, NetworkStatus>("NetworkStatus");
                Resolver.Register<BaseViewModel, PatientDataExport>("PatientDataExport");
                Resolver.Register<BaseViewModel, PatientListing>("PatientListing");
                Resolver.Register<BaseViewModel, Registration>("Registration");
                Resolver.Register<BaseViewModel, Findings>("Findings");
                Resolver.Register<BaseViewModel, OcularInfo>("OcularInfo");
                Resolver.Register<BaseViewModel, Symptoms>("Symptoms");
                Resolver.Register<BaseViewModel, SystemicIllness>("SystemicIllness");
                Resolver.Register<BaseViewModel, ReportVM>("ReportVM");
                Resolver.Register<BaseViewModel, About>("About");
                Resolver.Register<BaseViewModel, Email>("Email");
                Resolver.Register<BaseViewModel, NetworkConfigurations>("NetworkConfigurations");
                Resolver.Register<BaseViewModel, Dorvetec.Trinethra.VM.ViewModels.Settings.ReportSettings>("ReportSettings");
                Resolver.Register<BaseViewModel, Tools>("Tools");
                Resolver.Register<BaseViewModel, CompareImagesVM>("CompareImagesVM");
                Resolver.Register<BaseViewModel, GlaucomaAnalyserVM>("GlaucomaAnalyserVM");
                Resolver.Register<BaseViewModel, LesionMarkerVM>("LesionMarkerVM");
                Resolver.Register<BaseViewModel, LipidLayerAnalyserVM>("LipidLayerAnalyserVM");
                Resolver.Register<BaseViewModel, OpacityDetectionVM>("OpacityDetectionVM");
                Resolver.Register<BaseViewModel, TearMinicusAnalyserVM>("TearMinicusAnalyserVM");
                Resolver.Register<BaseViewModel, MieboScoreAnalyserVM>("MieboScoreAnalyserVM");
                Resolver.Register<BaseViewModel, UploadImages>("UploadImages");
                Resolver.Register<BaseViewModel, ExtractVideoFramesVM>("ExtractVideoFramesVM");
            }
        }

        /// <summary>
        /// Sets the active product code from the advanced settings. It needs the repositories and
        /// ApplicationData.IsOem, which LoadDataForLaunch sets up, so it runs after it.
        /// </summary>
        private static void ConfigureProduct()
        {
            var settingsRepo = Resolver.Resolve<ISettingsRepository>();
            var advSettings = settingsRepo.GetAdvancedSettings();
            // On first launch there are no advanced settings, so defaults with product code VPD
            // are saved and then read back; advSettings then holds what the repository stored.
            if (advSettings == null)
            {
                advSettings = new AdvancedSettingsModel
                {
                    Artifact = 0.41,
                    Darkness = 0.72,
                    Glare = 0.46,
                    Normal = 0.46,
                    SaturatedDisk = 0.28,
                    Uniformity = 0.47,
                    ProductCode = "VPD"
                };
                settingsRepo.UpdateSettings(advSettings, "advanced");
                advSettings = settingsRepo.GetAdvancedSettings();
            }
            else
            {
                // Stored settings with no product code or with "BIO" are moved to "VPD" and saved,
                // so the value read below is never empty after this step.
                if (string.IsNullOrEmpty(advSettings.ProductCode) || advSettings.ProductCode == "BIO")
                {
                    advSettings.ProductCode = "VPD";
                    settingsRepo.UpdateSettings(advSettings, "advanced");
                }
            }
            // OEM launches always use VPD, whatever is stored; other launches use the stored code.
            if (ApplicationData.IsOem)
            {
                ApplicationData.ProductCode = "VPD";
            }
            else
            {
                ApplicationData.ProductCode = advSettings.ProductCode;
            }
        }

        /// <summary>
        /// Image buffers are set up for Trinethra before the Player is created and stored as the
        /// shared camera in ApplicationManager.
        /// </summary>
        private static void RegisterPlayer()
        {
            ImageBuffers.InitBuffers(Products.Trinethra);
            ApplicationManager.cam = new Player();
        }


        /// <summary>
        /// Applies database migrations and initialises the repo.
        /// </summary>
        private static void LoadDataForLaunch(LicenseType launchType)
        {

            // The license and OEM flag are stored first, so they are set even if the database step
            // below fails.
            ApplicationData.CurrentLicense = launchType;
            ApplicationData.IsOem = launchType == LicenseType.Oemmode;
            try
            {
                // Migrations are applied before the repository context is set and the repositories
                // are registered, so the repositories see the current schema.
                AddMigrations.ApplyDatabaseMigrations("");

                Repository.SetContext();
                Repository.RegisterRepos();
            }
            catch (Exception ex)
            {
                // Any database failure is logged and the user is told, and a shutdown is
                // requested.
                Logger.LogError("Data base connetion not available", ex);
                ShowMessage(Localizer.GetText("Unable_to_initalize_data_for_launch"));
                System.Windows.Application.Current.Shutdown();

            }
        }

        //check license status
        private static bool ProcessLicense(string product)
        {
            // A missing license file stops the launch before any status is read.
            if (!Licenser.DoesLicenseExist(""))
            {
                ShowMessage(Localizer.GetText("LICENSE_FILE_DOSENT_EXISTS"));
                System.Windows.Application.Current.Shutdown();
                return false;
            }

            Logger.LogInfo("Processing license start");
            var licenseStatus = Licenser.GetLicenseStatus(product);
            Logger.LogInfo("License status: " + licenseStatus);
            // Only ExpiryClose and statuses not listed here, such as a valid license, return true.
            // Every other status returns false, so Initialize stops, and the user either sees the
            // activation window or the app shuts down.
            switch (licenseStatus)
            {
                case LicenseStatus.NotExists:
                    {
                        ShowMessage(Localizer.GetText("LICENSE_FILE_DOSENT_EXISTS"));
                        System.Windows.Application.Current.Shutdown();
                        return false;
                    }
                // The user is asked whether to activate now. If ShowRadConfirmWindow returns 0, a
                // LicenseActivator is bound to the activation window, and the window is shown only
                // if the activator reports the license as inactive. Any other answer requests
                // shutdown.
                case LicenseStatus.NotActivated:
                    {
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("Software_has_not_activated"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)
                        {
                            var modal = new LicenseActivator(product);
                            var licence_Activation = new Dorvetec.Trinethra.UI.Views.LicenseActivation();
                            licence_Activation.DataContext = modal;
                            if (!modal.IsLicenseActive)
                            {
                                licence_Activation.Show();
                            }
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                        return false;
                    }
                // Tampering opens the activation window without asking first; there is no shutdown
                // branch here.
                case LicenseStatus.TamperingExists:
                    {
                        var licenseActivationModal = new LicenseActivator(product);
                        var licenseActivationForm = new Dorvetec.Trinethra.UI.Views.LicenseActivation();
                        licenseActivationForm.DataContext = licenseActivationModal;
                        if (!licenseActivationModal.IsLicenseActive)
                        {
                            licenseActivationForm.Show();
                        }
                        return false;
                    }
                // A license near expiry still launches, after an alert listing the features that
                // expire soon or have already expired.
                case LicenseStatus.ExpiryClose:
                    {
                        AlertExpiry(Licenser.GetAllRemainingDays());

                        break;
                    }
                // Deactivated, Invalidated, Expired and InvalidEntries follow the same pattern as
                // NotActivated, each with its own localized question.
                case LicenseStatus.Deactivated:
                    {
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("SOFTWARE_LICENSE_DEACTIVATED"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)
                        {
                            var licenseActivationModal = new LicenseActivator(product);
                            var licenseActivationForm = new Dorvetec.Trinethra.UI.Views.LicenseActivation();
                            licenseActivationForm.DataContext = licenseActivationModal;
                            if (!licenseActivationModal.IsLicenseActive)
                            {
                                licenseActivationForm.Show();
                            }
                            
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                        return false;
                    }
                case LicenseStatus.Invalidated:
                    {
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("SOFTWARE_LICENSE_INVALIDATED"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)
                        {
                            var licenseActivationModal = new LicenseActivator(product);
                            var licenseActivationForm = new Dorvetec.Trinethra.UI.Views.LicenseActivation();
                            licenseActivationForm.DataContext = licenseActivationModal;
                            if (!licenseActivationModal.IsLicenseActive)
                            {
                                licenseActivationForm.Show();
                            }
                            
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                        return false;
                    }
                case LicenseStatus.Expired:
                    {
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("SOFTWARE_LICENSE_EXPIRED"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)
                        {
                            var licenseActivationModal = new LicenseActivator(product);
                            var licenseActivationForm = new Dorvetec.Trinethra.UI.Views.LicenseActivation();
                            licenseActivationForm.DataContext = licenseActivationModal;
                            if (!licenseActivationModal.IsLicenseActive)
                            {
                                licenseActivationForm.Show();
                            }
                          
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                        return false;
                    }
                case LicenseStatus.InvalidEntries:
                    {

                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("LICENSE_ACTIVATION_INVALID_ENTRIES"), Localizer.GetText("YES"), Localizer.GetText("NO")) == 0)
                        {
                            var licenseActivationModal = new LicenseActivator(product);
                            var licenseActivationForm = new Dorvetec.Trinethra.UI.Views.LicenseActivation();
                            licenseActivationForm.DataContext = licenseActivationModal;
                            if (!licenseActivationModal.IsLicenseActive)
                            {
                                licenseActivationForm.Show();
                            }
                        }
                        else
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Maps the licensed type and the command-line mode to the launch type. More than one
        /// argument (the first is the executable path) counts as EMR mode. StandAlone needs no
        /// arguments, and Oemmode needs arguments; a mismatch in either gives EvalMode. Hybrid
        /// becomes StandAlone without arguments and Oemmode with them. Any other type gives
        /// EvalMode.
        /// </summary>
        private static LicenseType GetLaunchType()
        {
            LicenseType availableLicenseType = Licenser.GetLicenseType();
            bool isEmrMode = Environment.GetCommandLineArgs().Count() > 1;

            switch (availableLicenseType)
            {
                case LicenseType.StandAlone:
                    if (isEmrMode) return LicenseType.EvalMode;
                    return LicenseType.StandAlone;
                case LicenseType.Oemmode:
                    if (!isEmrMode) return LicenseType.EvalMode;
                    return LicenseType.Oemmode;
                case LicenseType.Hybrid:
                    if (!isEmrMode) return LicenseType.StandAlone;
                    return LicenseType.Oemmode;
                default:
                    return LicenseType.EvalMode;
            }
        }

        /// <summary>
        /// Builds one alert from the remaining days per feature. Values from 1 up to
        /// Licenser.NOTIFICATION_DAYS add an expiring line, and 0 or below add an expired line,
        /// e.g. -3 days gives an expired entry. Features with more days add nothing, so if all have
        /// more, no alert is shown or logged.
        /// </summary>
        private static void AlertExpiry(Dictionary<string, int> features)
        {
            var message = "";

            features.Keys.ToList().ForEach((f) =>
           {
               int r = features[f];
               if (r <= Licenser.NOTIFICATION_DAYS && r > 0)
               {
                   message += string.Format(Localizer.GetText("LICENSE_EXPIRATION_MESSAGE"), f, r) + "\n";
               }
               else if (r <= 0)
               {
                   message += string.Format(Localizer.GetText("LICENSE_EXPIRED_MESSAGE"), f, r) + "\n";
               }
           });

            if (message != "")
            {
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ATTENTION"), message);

                Logger.LogInfo(message);
            }
        }

        /// <summary>
        /// An empty or null text is replaced by a generic critical-error message, so the dialog
        /// always has content.
        /// </summary>
        public static void ShowMessage(string text = "")
        {
            text = string.IsNullOrEmpty(text) ? "Application encountered a critical error.Please refer to the Error logs or Contact Support." : text;

            if (MessageBox.Show(text,"Application Error",MessageBoxButton.OK,MessageBoxImage.Stop) == MessageBoxResult.Yes)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Merges a resource dictionary that maps view models to views into the application's
        /// resources. Oemmode uses OemDataContextMapping.xaml, and every other launch type uses
        /// StandardDataContextMapping.xaml. Both come from the UI assembly named after product.
        /// </summary>
        private static void MapPages(LicenseType launchType, string product)
        {
            try
            {
                // Pack URI pointing into the referenced assembly Dorvetec.Trinethra.UI.<product>;
                // the file name is added in the switch below.
                string basepath = $"pack://application:,,,/Dorvetec.Trinethra.UI.{product};component/";
                string path = $@"StandardDataContextMapping.xaml";
                ResourceDictionary dict2 = new ResourceDictionary();
                switch (launchType)
                {
                    case LicenseType.StandAlone:
                        path = basepath + @"StandardDataContextMapping.xaml";
                        break;
                    case LicenseType.Oemmode:
                        path = basepath + @"OemDataContextMapping.xaml";
                        break;
                    default:
                        path = basepath + @"StandardDataContextMapping.xaml";
                        break;
                }

                // Setting Source loads the XAML, so a missing assembly or file fails here or on
                // Add, and the error is only logged; the launch goes on without the mapping.
                dict2.Source = new Uri(path);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict2);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error loading data context", ex);
            }
        }
    }
}
