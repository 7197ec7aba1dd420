/*
 * Drives the main window: it holds the page on screen, its title, theme and footer text, the
 * active patient and the device status, and routes navigation through MoveToPage, which the
 * constructor installs as PageTurner.ChangePage. PageTurner.PageStack keeps visited pages with the
 * newest at index 0; MoveToPage pushes, NavigatePreviousState pops, and onExitPage runs before
 * leaving a page to stop the camera and settle unsaved edits. USB events reach NotificationEvent
 * through Sniffer, and player events reach NotifyUI and UpdateFooter; all of them end in Notify,
 * which updates the footer on the dispatcher thread and ignores a code equal to the last one
 * shown. The static player cam and ApplicationData are shared state read and written by
 * navigation, device handling and exit. In OEM mode the patient comes from the command line, the
 * home and back controls stay hidden, and exit proceeds whatever the dialog answer.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.ImagingApi;
using Dorvetec.Trinethra.DeviceManager.USB;
using Dorvetec.Trinethra.AdditionalFeatures;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Dorvetec.Trinethra.Resources;

namespace Dorvetec.Trinethra.VM.ViewModels
{
    public class ApplicationManager : BaseViewModel
    {        
        public static int SelectedAperture = -1;

        /// <summary>
        /// Last device code handled by NotificationEvent; a code equal to it is skipped, so each
        /// change of device state is processed once. Starts at 0.
        /// </summary>
        private int previousNotificationErrorCode;
        /// <summary>
        /// Last code shown by Notify, used the same way so the footer is not rewritten for a
        /// repeated code.
        /// </summary>
        private int previousNotifyRes;
        /// <summary>
        /// Page most recently passed to MoveToPage; the device, session and exit handlers test it
        /// to know whether imaging is on screen.
        /// </summary>
        private Pages page;
        /// <summary>
        /// Set by NavigatePreviousState so that MoveToPage does not push the page it is returning
        /// to; MoveToPage clears it after a successful switch.
        /// </summary>
        private bool IsBack = false;

        protected IPatientRepository patientrepo;
        protected ISettingsRepository settingRepo;
        DhpConfigurationModel dhpConfigData;
        DicomStoreModel dicomStoreData;
        /// <summary>
        /// Player shared by every instance; the constructor resolves it only while it is still null
        /// but rewires its callbacks each time.
        /// </summary>
        public static ImagePlayer cam;

        private ActiveTimer activetimer;

        public ActivePatient ActiveCurrentPatient { get; set; }

        #region "Class Properties"

        private BaseViewModel currentPage;

        public BaseViewModel CurrentPage
        {
            get
            {
                return currentPage;
            }

            set
            {
                currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        private bool isDeviceConnected;
        public bool IsDeviceConnected
        {
            get
            { return isDeviceConnected; }
            set
            { isDeviceConnected = value; }
        }

        private bool homeAndBackVisibility;
        public bool HomeAndBackVisibility
        {
            get
            {

                return homeAndBackVisibility;
            }
            set
            {
                // In OEM mode the value passed in is ignored and the controls stay hidden, so
                // callers such as MoveToPage can set true without checking the mode.
                if (ApplicationData.IsOem)
                {
                    homeAndBackVisibility = false;
                }
                else
                {
                    homeAndBackVisibility = value;
                }
                OnPropertyChanged("HomeAndBackVisibility");

            }
        }

        private bool oemBackVisibility;
        public bool OemBackVisibility
        {
            get
            {

                return oemBackVisibility;
            }
            set
            {
                oemBackVisibility = value;
                OnPropertyChanged("OemBackVisibility");

            }
        }

        private string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        private string windowTitle;
        public string WindowTitle
        {
            get
            { return windowTitle; }
            set
            {
                windowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        private string deviceStatus;
        public string DeviceStatus
        {
            get
            { return deviceStatus; }
            set
            {
                deviceStatus = value;
                OnPropertyChanged("DeviceStatus");
            }
        }

        private Brush deviceStatusColour;
        public Brush DeviceStatusColour
        {
            get
            { return deviceStatusColour; }
            set
            {
                deviceStatusColour = value;
                OnPropertyChanged("DeviceStatusColour");
            }
        }

        /// <summary>
        /// Assign through CurrentPatient rather than this field: the setter also publishes the
        /// patient to PageTurner.ActivePatients, which NavigateToActivePatient later passes as page
        /// data, and raises the change notification.
        /// </summary>
        public PatientDetails currentPatient;
        public PatientDetails CurrentPatient
        {
            get
            {
                return currentPatient;
            }
            set
            {
                PageTurner.ActivePatients = value;
                currentPatient = value;
                OnPropertyChanged("CurrentPatient");
            }
        }

        private string theme;
        public string Theme
        {
            get
            { return theme; }
            set
            {
                theme = value;
                OnPropertyChanged("Theme");
            }
        }

        private string activepatientname;
        public string ActivePatientName
        {
            get
            { return activepatientname; }
            set
            {
                activepatientname = value;
                OnPropertyChanged("ActivePatientName");
            }
        }

        #endregion

        #region "Command prop"

        public RelayCommand ExitCommand
        {
            get;
            private set;
        }

        public RelayCommand PreviousScreenCommand
        {
            get;
            private set;
        }

        public RelayCommand<string> NavCommand
        {
            get;
            private set;
        }

        public RelayCommand NavigateActive
        {
            get;
            private set;
        }

        public RelayCommand<object> CloseActiveVisit
        {
            get;
            private set;
        }

        public RelayCommand SettingsCommand
        {
            get;
            private set;
        }
        public RelayCommand HelpCommand
        {
            get;
            set;
        }
        #endregion

        #region "Active Timer Properties"

        private System.Windows.Visibility activeTimerInfoVisibility;
        public System.Windows.Visibility ActiveTimerInfoVisibility
        {
            get
            {
                return activeTimerInfoVisibility;
            }
            set
            {
                activeTimerInfoVisibility = value;
                OnPropertyChanged("ActiveTimerInfoVisibility");
            }
        }

        private string activeTimerValue;
        public string ActiveTimerValue
        {
            get
            {
                // A null value is handed to bindings as an empty string.
                if (String.IsNullOrEmpty(activeTimerValue))
                    return String.Empty;
                return activeTimerValue;
            }
            set
            {
                activeTimerValue = value;
                OnPropertyChanged("ActiveTimerValue");
            }
        }

        private string activeTimerPatientName;
        public string ActiveTimerPatientName
        {
            get
            { return activeTimerPatientName; }
            set
            {
                activeTimerPatientName = value;
                OnPropertyChanged("ActiveTimerPatientName");
            }
        }
        private string activeTimerMRN;
        public string ActiveTimerMRN
        {
            get
            { return activeTimerMRN; }
            set
            {
                activeTimerMRN = value;
                OnPropertyChanged("ActiveTimerMRN");
            }
        }

        #endregion

        /// <summary>
        /// Wires repositories, commands and PageTurner delegates, shows the home page, then hooks
        /// device, timer and system events.
        /// </summary>
        public ApplicationManager()
        {
            // All setup shares one try: a failure at any step is logged and every later step,
            // including device and timer wiring, is skipped, leaving a partly built shell.
            try
            {
                patientrepo = Resolver.Resolve<IPatientRepository>();
                settingRepo = Resolver.Resolve<ISettingsRepository>();
                ExitCommand = new RelayCommand(ExitApp);
                PreviousScreenCommand = new RelayCommand(NavigatePreviousState);
                NavCommand = new RelayCommand<string>(ChangeState);
                SettingsCommand = new RelayCommand(ShowTeleSettings);
                HelpCommand = new RelayCommand(ShowContextualHelp);
                UserSecurity.LoggedInUser = WindowsIdentity.GetCurrent().Name;
                // Clearing the stack and installing MoveToPage and ClearActivePatient as
                // PageTurner delegates has to happen before any page code calls
                // PageTurner.ChangePage.
                PageTurner.PageStack.Clear();
                PageTurner.ChangePage = MoveToPage;
                PageTurner.ClearActivePatient = ClearActivePatient;
                // An empty patient is set so CurrentPatient is not null when MoveToPage reads
                // CurrentPatient.Active or CreateActivePatient clears its Active flag.
                CurrentPatient = new PatientDetails();
                CurrentPage = PageTurner.GetPage(Pages.HomePage);
                if (ApplicationData.IsOem)
                {

                    // The home page gets the patient built from the command line; if the arguments
                    // lack a visit or patient id, patient stays null and that is what the page
                    // receives. The stack is not seeded here, since MoveToPage pushes every
                    // forward page in OEM mode.
                    this.OpenInCmdMode();
                    CurrentPage.Data = patient;
                }
                else
                {

                    // Outside OEM mode HomePage is seeded at index 0 as the bottom entry that back
                    // navigation returns to.
                    PageTurner.PageStack.Insert(0, Pages.HomePage);
                }
                #region Active Patient Section
                NavigateActive = new RelayCommand(NavigateToActivePatient);
                CloseActiveVisit = new RelayCommand<object>(CloseAcitvePatient);
                #endregion
                // Error descriptions are loaded for the current UI language, lower-cased, before
                // Notify asks ErrorCodes for them.
                ErrorCodes.Load(Localizer.Language.ToLower());
                PageTitle(Pages.HomePage);
                if (cam == null)
                {
                    cam = Resolver.Resolve<ImagePlayer>("Player");
                }
                // Reassigned on every construction so events from the shared player reach this
                // instance.
                cam.DeviceNotification = NotifyUI;
                cam.DeviceNotificationUpdate = UpdateFooter;
                SetNotificationTray();
                ActiveTimerInfoVisibility = System.Windows.Visibility.Hidden;
                if (ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "VPD")
                {
                    // Timers run only for NHD and VPD. Any visit whose timer was still active is
                    // looked up and its timer restarted with that patient's id, name and MRN; a
                    // result of -1 skips the restart.
                    activetimer = ActiveTimer.GetInstance;
                    activetimer.PropertyChangedTimerInfoLabelVisibility += new PropertyChangedEventHandler(Activetimer_PropertyChangedTimerInfoLabelVisibility);
                    activetimer.PropertyChangedTimerLabel += new PropertyChangedEventHandler(Activetimer_PropertyChangedTimerLabel);
                    int visitID = activetimer.CheckForActiveTimersForAllPatients();
                    if (visitID != -1)
                    {
                        PatientDetails patientDetails = patientrepo.GetPatientDetailsForVisitID(visitID);

                        activetimer.StartTimer(patientDetails.PatientID, visitID, patientDetails.FullName, patientDetails.MRN);
                    }
                }

                // Start-up housekeeping in this order: disk-space warning, session-unlock hook,
                // then removal of folders of deleted patients.
                LowMemoryNotification();
                Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                DeletePatientDetailsfromDisk();


            }
            catch (Exception e)
            {
                Logger.LogError("Error in ApplicationManager ", e);
            }
        }

        /// <summary>
        /// For every patient the repository reports as deleted, each visit's VisitLocation folder
        /// is removed with all its contents; empty locations and folders already gone are skipped.
        /// The single try covers the whole loop, so the first failing delete stops the remaining
        /// patients and visits for this launch.
        /// </summary>
        private void DeletePatientDetailsfromDisk()
        {
            try
            {
                List<PatientDetails> deletedPatient = patientrepo.GetDeletedPatients();
                foreach (PatientDetails pt in deletedPatient)
                {
                    List<StudyVisitModel> visitResult = new List<StudyVisitModel>();
                    visitResult = patientrepo.GetPatientVisitsByPatientID(pt.PatientID);
                    // A null visit list leaves nothing to delete for that patient.
                    if (visitResult != null)
                    {
                        for (int i = 0; i < visitResult.Count; i++)
                        {
                            string location = visitResult[i].VisitLocation;
                            if (!string.IsNullOrEmpty(location))
                            {
                                if (Directory.Exists(location))
                                    Directory.Delete(location, true);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while deleting patient data upon application launch for patients that have been deleted", e);
            }
        }

        /// <summary>
        /// Only an unlock while the imaging page is current shows the notice; other session changes
        /// and other pages are ignored.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionUnlock && page == Pages.ImagingPage)
            {
                Logger.LogInfo("Session Unlock: ");
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("SYSTEM_UNLOCK_NOTIFICATION"));
            }           
        }

        /// <summary>
        /// Copies the timer's label text into the bound property each time the timer raises its
        /// label event.
        /// </summary>
        private void Activetimer_PropertyChangedTimerLabel(object sender, PropertyChangedEventArgs e)
        {
            ActiveTimerValue = activetimer.TimerLabelVal;
        }

        /// <summary>
        /// When the timer reports visible, the patient name and MRN are refreshed and the strip
        /// shown; when hidden, the last name and MRN stay in the properties but are not displayed.
        /// </summary>
        private void Activetimer_PropertyChangedTimerInfoLabelVisibility(object sender, PropertyChangedEventArgs e)
        {
            if (activetimer.TimerVisibility)
            {
                ActiveTimerInfoVisibility = System.Windows.Visibility.Visible;
                ActiveTimerMRN = activetimer.ActivePatientMRN;
                ActiveTimerPatientName = activetimer.ActivePatientName;
            }
            else
            {
                ActiveTimerInfoVisibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// The drive root of the data path read from the registry is matched case-insensitively
        /// against each ready drive, and an alert is shown when that drive's free space in whole
        /// gibibytes is under 16. Each division truncates: 17,000,000,000 bytes gives 16,601,562,
        /// then 16,212, then 15, so the alert shows, while a drive with 16.9 GiB free counts as 16
        /// and shows none. Errors are logged and start-up continues.
        /// </summary>
        private void LowMemoryNotification()
        {
            try
            {
                string drivepath = Path.GetPathRoot(ImageUtil.GetFHPLPathFromRegistry());

                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    if (drivepath.ToLower() == d.Name.ToLower() && d.IsReady)
                    {
                        long freeSpace = d.AvailableFreeSpace / 1024 / 1024 / 1024;

                        if (freeSpace < 16)
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IFU_disc_space"), string.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in Reading FHPL path- Check the registry", e);
            }
        }

        /// <summary>
        /// Builds install path, product key, help, Resources, ContextualHelp, then the key followed
        /// by UserManual.chm, and opens it with the Windows Forms help viewer; if the file is
        /// missing nothing is shown and only the path is logged.
        /// </summary>
        private void ShowContextualHelp()
        {
            try
            {
                string productKey = GetProductKey();
                string productHelpFileName = string.Format("{0}UserManual.chm", productKey);

                String contextualHlpFile = ImageUtil.GetInstallationPath() + Path.DirectorySeparatorChar + productKey + Path.DirectorySeparatorChar + "help" + Path.DirectorySeparatorChar + "Resources" + Path.DirectorySeparatorChar + "ContextualHelp" + Path.DirectorySeparatorChar + productHelpFileName;

                Logger.LogInfo("file Path" + contextualHlpFile);
                FileInfo file = new FileInfo(contextualHlpFile);
                if (file.Exists)
                {
                    System.Windows.Forms.Help.ShowHelp(null, contextualHlpFile);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while launching context help", e);
            }
        }

        /// <summary>
        /// Opens tele-mode settings through PageTurner, passing this shell's Data, which is the OEM
        /// patient or null.
        /// </summary>
        private void ShowTeleSettings()
        {
            PageTurner.ChangePage(Pages.TeleModeSettings, this.Data);
        }


        /// <summary>
        /// Parses the process arguments into CmdOptions; patient is built only when both a visit id
        /// and a patient id are present, otherwise it keeps its previous value.
        /// </summary>
        public void OpenInCmdMode()
        {
            var paramter1 = CommandLine.Parser.Default
                   .ParseArguments<CmdOptions>(Environment.GetCommandLineArgs()).Value;
      
            if (paramter1 != null && !string.IsNullOrEmpty(paramter1.Visitid) && !string.IsNullOrEmpty(paramter1.PatientId))
            {
                string datapath = ImageUtil.GetDataPathForTeleMode();
                // The visit folder is the tele-mode data path, then PatientId, Visitid and Images,
                // and it is created below when missing so later pages can write into it.
                string OEMDataPath = datapath + "\\" + paramter1.PatientId + "\\" + paramter1.Visitid + "\\" + "Images";

                Logger.LogInfo("OEMDataPath " + OEMDataPath);
                string dateTimeFormat = "yyMMddHHmmss";
                // Visitid doubles as a timestamp: two-digit year, month, day, hour, minute and
                // second, read as local time. If it does not fit, TryParseExact leaves VisitDate
                // as DateTime.MinValue and the result is not checked.
                DateTime.TryParseExact(paramter1.Visitid, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime VisitDate);
                // Both IDs are fixed at 1 and the external patient id goes into MRN; the patient
                // starts inactive until MoveToPage activates it on the imaging page.
                patient = new PatientDetails()
                {

                    PatientID = 1,
                    LatestVisitId = 1,
                    MRN = paramter1.PatientId,
                    LatestVisit = VisitDate,
                    LatestVisitPath = OEMDataPath,
                    Active = false
                };
                if (!Directory.Exists(patient.LatestVisitPath))
                {
                    Directory.CreateDirectory(patient.LatestVisitPath);

                }
            }


        }
        /// <summary>
        /// Short product name used in the help file path, looked up from
        /// ApplicationData.ProductCode.
        /// </summary>
        private static string GetProductKey()
        {
            return ProductCodes.GetShortNameForCode(ApplicationData.ProductCode);
        }

        /// <summary>
        /// After a Yes, the active patient is replaced with an empty one and the player stopped;
        /// errors there are logged and the home page opens either way. A No leaves everything
        /// unchanged.
        /// </summary>
        private void CloseAcitvePatient(object pt)
        {
            if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("CLOSE_CURRENT_VISIT"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
            {
                try
                {
                    ClearActivePatient();
                    cam.Stop();
                }
                catch (Exception e)
                {
                    Logger.LogError("Error in closing active Patient", e);
                }
                PageTurner.ChangePage(Pages.HomePage, null);
            }
        }
        /// <summary>
        /// Installed as PageTurner.ClearActivePatient; going through the CurrentPatient setter also
        /// empties PageTurner.ActivePatients.
        /// </summary>
        private void ClearActivePatient()
        {
            
            CurrentPatient = new PatientDetails();
        }

        /// <summary>
        /// Changes a flag on the existing object, which the CurrentPatient setter would not see, so
        /// the change notification is raised by hand for bindings on CurrentPatient.
        /// </summary>
        internal void SetActive(bool value)
        {
            CurrentPatient.Active = value;
            OnPropertyChanged("CurrentPatient");
        }
        /// <summary>
        /// The display name is FirstName, a comma, then LastName with no space, so a first name
        /// alone leaves a trailing comma; when both are empty the localized placeholder is used.
        /// The outgoing patient is marked inactive before the new one replaces it, so only the
        /// current object carries the flag. Null data changes nothing, and MoveToPage's following
        /// SetActive(true) then marks the existing patient active.
        /// </summary>
        private void CreateActivePatient(PatientDetails data, bool getImages = false)
        {
            if (data != null)
            {
                if (string.IsNullOrEmpty(data.FirstName) && string.IsNullOrEmpty(data.LastName))
                {
                    ActivePatientName = Localizer.GetText("NAME_NOT_ENTERED");
                }
                else
                {
                    ActivePatientName = data.FirstName + "," + data.LastName;
                }
                CurrentPatient.Active = false;
                CurrentPatient = data;

            }

        }

        /// <summary>
        /// Reads the camera and board identifiers from app settings and registers NotificationEvent
        /// with Sniffer for them; a missing key leaves a null entry in the array passed on.
        /// </summary>
        private void SetNotificationTray()
        {
            string aperture = ConfigurationManager.AppSettings.Get("CameraVidPid");
            string board = ConfigurationManager.AppSettings.Get("BoardVidPid");
            String[] pid_string = new string[2] { aperture, board };
            Sniffer.SetHandler(NotificationEvent, pid_string);
        }

        /// <summary>
        /// Passes the information of the device connection to Camera ViewModel 
        /// Calls for UI Updation
        /// </summary>
        private void NotifyUI(int res)
        {
            // Queued on the UI dispatcher at ApplicationIdle and waited for. The footer is updated
            // first, and since Notify's own Invoke runs inline on this thread, the alert then
            // reads the fresh deviceStatus before the current page gets the raw code. When Notify
            // skips a repeated code, the alert shows the text already there.
            System.Windows.Threading.Dispatcher dp = Application.Current.Dispatcher;
            if (dp != null)
                dp.Invoke(new Action(() =>
                {
                    Notify(res);
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("DEVICE_CONNECTION"), deviceStatus);
                    CurrentPage.UpdateStatus(res);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Calls for UI Updation
        /// </summary>
        private void UpdateFooter(int res)
        {
            // Footer-only counterpart of NotifyUI: no alert and no page update.
            System.Windows.Threading.Dispatcher dp = Application.Current.Dispatcher;
            if (dp != null)
                dp.Invoke(new Action(() =>
                {
                    Notify(res);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// callback for notification event that process the errorcode sent
        /// and notify UI accordingly
        /// </summary>
        private void NotificationEvent(int errorCode)
        {
            // Off the imaging page a disconnect (100) updates the footer at once, marshalled to
            // the UI thread when the call arrives from another thread. This runs apart from the
            // duplicate check below, so a repeated 100 still reaches Notify, which applies its own
            // check.
            if (this.page != Pages.ImagingPage)
            {
                if (errorCode == 100)
                {
                    if (!Application.Current.Dispatcher.CheckAccess())
                    {
                        System.Windows.Threading.Dispatcher dp = Application.Current.Dispatcher;
                        if (dp != null)
                            dp.Invoke(new Action(() =>
                            {
                                Notify(errorCode);
                            }));
                    }
                    else
                    {
                        Notify(errorCode);
                    }
                }
            }

            // Only a code different from the last handled one is processed, so 111 followed by 111
            // runs the connection work once. Codes other than 100 and 111 skip the switch and only
            // reach Notify below.
            if (errorCode != previousNotificationErrorCode)
            {
                previousNotificationErrorCode = errorCode;
                switch (errorCode)
                {
                    case 100:
                        {
                            try
                            {
                                // 100 - device is disconnected
                                ApplicationData.IsDeviceConnected = false;
                                // The flag and CameraResult live in shared ApplicationData, where
                                // other view models read the device state.
                                ApplicationData.CameraResult = 100;
                                Notify(errorCode);
                                Logger.LogInfo("device disconnected");
                                // On the imaging page for the listed products the page is told
                                // first and then the player closed. VPD off the imaging page still
                                // closes the player; other products off the imaging page keep it
                                // open.
                                if (this.page == Pages.ImagingPage && (ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "ULT" || ApplicationData.ProductCode == "CHD" || ApplicationData.ProductCode == "VPD"))
                                {
                                    CurrentPage.UpdateStatus(100);
                                    cam.Close();
                                }

                                else if (ApplicationData.ProductCode == "VPD")
                                {
                                    if (cam != null)
                                    {
                                        cam.Close();
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("Error on device disconnection event Error:100", ex);
                            }

                        }
                        break;

                    case 111:
                        {
                            try
                            {
                                // 111 - device is connected, enable the capture
                                ApplicationData.IsDeviceConnected = true;
                                ApplicationData.CameraResult = 111;
                                // Code 123 is shown in the footer while the player opens, then
                                // replaced by the outcome below.
                                Notify(123);
                                // Open's result decides the rest. DeviceDetails is published
                                // whatever it returns, and for NHD a null DeviceDetails turns the
                                // result into 100. Example: NHD, Open returns 0 with no details,
                                // res becomes 100, the 0-or-2 branch is skipped, and the check
                                // further down marks the device disconnected.
                                int res = cam.Open();
                                Logger.LogInfo("Camera open status on device connection: " + res.ToString());
                                ApplicationData.CurrentDeviceData = cam.DeviceDetails;
                                if (ApplicationData.ProductCode == "NHD" && ApplicationData.CurrentDeviceData == null)
                                {
                                    res = 100;
                                }

                                // Results 0 and 2 count as opened. On the imaging page, products
                                // other than NHD and ULT reconnect the page and, except VPD,
                                // restart playback; NHD and ULT get status 114 instead.
                                if (res == 0 || res == 2)
                                {
                                    if (this.page == Pages.ImagingPage)
                                    {
                                        if (!(ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "ULT"))
                                        {
                                            CurrentPage.OnReconnection();

                                            if (ApplicationData.ProductCode != "VPD")
                                            {
                                                cam.Play();
                                            }

                                        }
                                        else if (ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "ULT")
                                        {
                                            CurrentPage.UpdateStatus(114);
                                        }
                                    }
                                }

                                // NHD - firmware loaded
                                if (res == 120 && this.page == Pages.ImagingPage && ApplicationData.ProductCode == "NHD")
                                {
                                    CurrentPage.UpdateStatus(120);
                                }
                                // NHD - firmware upload failed
                                if (res == 125 && this.page == Pages.ImagingPage && ApplicationData.ProductCode == "NHD")
                                {
                                    CurrentPage.UpdateStatus(125);
                                }
                                // Not able to start capturing
                                if (res == 101 && (ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "ULT" || ApplicationData.ProductCode == "VPD"))
                                {
                                    // For 101 with these products the device is flagged
                                    // disconnected, the footer shows 101 and the method returns,
                                    // so the closing Notify(errorCode) does not run.
                                    ApplicationData.IsDeviceConnected = false;
                                    if (ApplicationData.ProductCode == "VPD")
                                    {
                                        CurrentPage.UpdateStatus(101);
                                    }
						            else
                                    {
                                        CurrentPage.OnReconnection();
                                    }
                                    ApplicationData.CameraResult = 101;
                                    Notify(res);
                                    return;
                                }
                                // Results -1 and 100 end the same way with status 100.
                                // previousNotificationErrorCode already holds 111 at this point,
                                // so another 111 is ignored until a different code arrives.
                                if (res == -1 || res == 100)
                                {
                                    ApplicationData.IsDeviceConnected = false;
                                    ApplicationData.CameraResult = 100;
                                    Notify(res);
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception while opening is handled as a disconnect.
                                ApplicationData.IsDeviceConnected = false;
                                ApplicationData.CameraResult = 100;
                                Notify(100);
                                return;
                            }

                        }
                        break;
                }
                // Reached for 100, for 111 results not returned above (such as 0, 2, 120 and 125),
                // and for every other new code; Notify's default case blanks the footer for codes
                // it does not list.
                Notify(errorCode);
            }

        }

        /// <summary>
        /// Backed by the patient field, which OpenInCmdMode also fills; the setter casts, so only
        /// PatientDetails or null can be assigned.
        /// </summary>
        public override object Data
        {
            get
            {
                return patient;
            }

            set
            {
                patient = (PatientDetails)value;
                OnPropertyChanged("Data");
            }

        }

        /// <summary>
        /// Reads and writes the shared ApplicationData flag, so a change here affects every OEM
        /// check in the application.
        /// </summary>
        public bool IsOem
        {
            get { return ApplicationData.IsOem; }
            set
            {
                ApplicationData.IsOem = value;
                OnPropertyChanged("IsOem");
            }
        }
        /// <summary>
        /// The shell itself never holds pending edits; assignments are dropped.
        /// </summary>
        public override bool InTransaction
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        private PatientDetails patient = null;

        /// <summary>
        /// Installed as PageTurner.ChangePage, so forward and back navigation both end here. The
        /// stack is a list with the newest page at index 0.
        /// </summary>
        private void MoveToPage(Pages page, object data)
        {
            // Message is cleared first; PageTitle below sets it again only for pages that carry a
            // disclaimer.
            Message = "";
            try
            {
                this.page = page;
                // Going home empties the stack; the push below then leaves only HomePage in it
                // outside OEM mode.
                if (this.page == Pages.HomePage)
                {
                    HomeAndBackVisibility = false;
                    PageTurner.PageStack.Clear();
                }
                else
                {
                    HomeAndBackVisibility = true;
                }
                // Pages reached by back are already on the stack and are not pushed again. Example
                // outside OEM: Home, Records, Details gives Details, Records, Home; back removes
                // Details and calls here with IsBack set, leaving Records, Home.
                if (!IsBack)
                {
                    // OEM pushes every forward page and shows its back control on every page
                    // except imaging.
                    if (ApplicationData.IsOem)
                    {
                        this.OemBackVisibility = true;
                        PageTurner.PageStack.Insert(0, page);
                        if (page == Pages.ImagingPage)
                        {
                            this.OemBackVisibility = false;
                        }
                    }
                    else
                    {
                        if (page != Pages.ImagingPage)
                        {
                            PageTurner.PageStack.Insert(0, page);
                        }
                        else
                        {
                            // Imaging is pushed unless the patient is already active and imaging
                            // is already in the stack, which keeps a second imaging entry out when
                            // returning to a running session.
                            if (!CurrentPatient.Active || !PageTurner.PageStack.Contains(Pages.ImagingPage))
                                PageTurner.PageStack.Insert(0, page);
                        }
                    }
                }
                if (page == Pages.ImagingPage)
                {
                    this.OemBackVisibility = false;
                    // An expired license returns before the page, title and data change; the stack
                    // update and the page field set above have already happened.
                    if (Licenser.HasLicenseExpired(ApplicationData.CurrentLicense))
                    {
                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ATTENTION"), "License has expired");
                        return;
                    }

                    // Device details read from the player are saved to the database outside OEM
                    // mode, or only published to ApplicationData in OEM mode.
                    if (cam.DeviceDetails != null)
                    {
                        if (!ApplicationData.IsOem)
                        {
                            SaveDeviceDetailsToDb();
                        }
                        else
                        {
                            ApplicationData.CurrentDeviceData = cam.DeviceDetails;
                        }
                    }
                    // The data has to be PatientDetails or null; any other type throws in the cast
                    // and the catch goes home.
                    CreateActivePatient((PatientDetails)data, true);
                    SetActive(true);

                }
                // The page is fetched, titled, then handed its data, in that order.
                CurrentPage = PageTurner.GetPage(page);
                PageTitle(page);
                CurrentPage.Data = data;
                IsBack = false;
            }
            catch (Exception e)
            {
                // Any failure is logged, HomePage is pushed and shown without data, and page is
                // set to HomePage through the assignment inside the PageTitle call.
                Logger.LogError("Error while changing page " + page.ToString(), e);
                PageTurner.PageStack.Insert(0, Pages.HomePage);
                this.HomeAndBackVisibility = false;
                CurrentPage = PageTurner.GetPage(Pages.HomePage);
                PageTitle(page = Pages.HomePage);
            }
        }


        /// <summary>
        /// The ID returned by the repository is written back onto the player's DeviceDetails
        /// object, which is then published as the current device; on failure the error is logged
        /// and false returned, leaving ApplicationData.CurrentDeviceData as it was.
        /// </summary>
        private bool SaveDeviceDetailsToDb()
        {
            try
            {
                int deviceID = patientrepo.AddOrUpdateDeviceDetails(cam.DeviceDetails);
                cam.DeviceDetails.DeviceID = deviceID;
                ApplicationData.CurrentDeviceData = cam.DeviceDetails;

                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("Error in saving DeviceInfo after reading from NVRAM ", e);
                return false;
            }
        }

        /// <summary>
        /// onExitPage is told an active patient was chosen, so a running imaging session is not
        /// ended or stopped. If the current page still holds edits afterwards, nothing happens.
        /// With a device connected, imaging opens unless already shown; without one, the details
        /// page opens. Both receive PageTurner.ActivePatients, the patient last set through
        /// CurrentPatient.
        /// </summary>
        private void NavigateToActivePatient()
        {
            onExitPage(isActivepatientSelected: true);
            if (!CurrentPage.InTransaction)
            {

                if (ApplicationData.IsDeviceConnected)
                {
                    if (page != Pages.ImagingPage)
                    {
                        PageTurner.ChangePage(Pages.ImagingPage, PageTurner.ActivePatients);
                        
                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ALREADY_ACTIVE"), "");
                    }
                }
                else
                {
                    PageTurner.ChangePage(Pages.PatientDetailsPage, PageTurner.ActivePatients);
                }
            }

        }

        /// <summary>
        /// Sets title and theme per page and, for some pages, the disclaimer Message; pages not
        /// listed keep the previous title and theme. HomePage uses the dark theme only in OEM mode.
        /// </summary>
        private void PageTitle(Pages page)
        {
            switch (page)
            {
                case Pages.HomePage:
                    WindowTitle = Localizer.GetText("HOME");
                    Theme = ApplicationData.IsOem ? "Dark" : "Light";
                    break;

                case Pages.PatientRegistrationPage:
                    WindowTitle = Localizer.GetText("PATIENT_REGISTRATION");
                    Theme = "Light";
                    break;

                case Pages.PatientRecordsPage:
                    WindowTitle = Localizer.GetText("PATIENT_LIST");
                    Theme = "Light";
                    break;

                case Pages.ExportPatientDetailsPage:
                    WindowTitle = Localizer.GetText("EXPORT_PATIENT_DETAILS");
                    Theme = "Light";
                    break;

                case Pages.ImportPatientDetailsPage:
                    WindowTitle = Localizer.GetText("IMPORT_PATIENT_DETAILS");
                    Theme = "Light";
                    break;

                case Pages.ImportWorkList:
                    WindowTitle = Localizer.GetText("IMPORT_WORKLIST");
                    Theme = "Light";
                    break;

                case Pages.SettingsPage:
                case Pages.TeleModeSettings:
                    WindowTitle = Localizer.GetText("SETTINGS");
                    Theme = "Light";
                    break;

                case Pages.PatientDetailsPage:
                    WindowTitle = Localizer.GetText("DETAILS");
                    Theme = "Light";
                    break;

                case Pages.ReportPreview:
                    WindowTitle = Localizer.GetText("REPORT_PREVIEW");
                    Theme = "Light";
                    break;

                case Pages.SupportPage:
                    WindowTitle = Localizer.GetText("SUPPORT");
                    Theme = "Light";
                    break;
                case Pages.UploadLogPage:
                    WindowTitle = Localizer.GetText("UPLOAD_STATUS");
                    Theme = "Light";
                     break;               
                case Pages.ImagingPage:
                    WindowTitle = Localizer.GetText("IMAGING");
                    Message = Localizer.GetText("IFU_Imaging_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.FundusReviewComparePage:
                    WindowTitle = Localizer.GetText("REVIEW_COMPARE");
                    Theme = "Dark";
                    break;

                case Pages.FundusReviewPageC1:
                    WindowTitle = Localizer.GetText("REVIEW_CUP_DISC");
                    Message = Localizer.GetText("IFU_CDR_disclaimer");
                    Theme = "Dark";
                    break;
                case Pages.FundusReviewPageCCT:
                    WindowTitle = Localizer.GetText("REVIEW_MEASURE_OPACITY");
                    Message = Localizer.GetText("IFU_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.FundusReviewPageC2:
                    WindowTitle = Localizer.GetText("REVIEW_MARK_LESIONS");
                    Message = Localizer.GetText("IFU_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.LipidLayerInterferometer:
                    WindowTitle = Localizer.GetText("LIPID_LAYER_INTERFEROMETRY");
                    Message = Localizer.GetText("IFU_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.MeibomianGlandAnalysis:
                    WindowTitle = Localizer.GetText("MEIBOMIAN_GLAND_ANALYSIS");
                    Message = Localizer.GetText("IFU_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.TearMeniscusAnalysis:
                    WindowTitle = Localizer.GetText("TEAR_MENISCUS_ANALYSIS");
                    Message = Localizer.GetText("IFU_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.PosteriorVideoframes:
                    WindowTitle = "Posterior video frames";
                    Theme = "Dark";
                    break;
                case Pages.MontagePage:
                    WindowTitle = Localizer.GetText("MONTAGE");
                    Theme = "Dark";
                    break;

                case Pages.Videoframespage:
                    WindowTitle = Localizer.GetText("EXTRACT_VIDEO_FRAMES");
                    Theme = "Dark";
                    break;

                case Pages.ReviewPage:
                case Pages.TeleModeReviewPage:
                    WindowTitle = Localizer.GetText("REVIEW");
                    Message = Localizer.GetText("IFU_Imaging_disclaimer");
                    Theme = "Dark";
                    break;

                case Pages.UploadPage:
                    WindowTitle = Localizer.GetText("UPLOAD");
                    Theme = "Dark";
                    // Settings are read each time the upload page opens. For NHD: DHP on and
                    // auto-upload off gives the upload note, DHP off and auto-upload on gives the
                    // attention line, both on joins both texts, and both off leaves Message empty.
                    // Other products show the attention line whenever auto-upload is on.
                    dhpConfigData = settingRepo.GetDhpSettings();
                    dicomStoreData = settingRepo.GetDicomStoreSettings();
                    if (ApplicationData.ProductCode == "NHD")
                    {
                        if (dhpConfigData.EnableDHP && !dicomStoreData.DicomAutoUpload)
                        {
                            Message = Localizer.GetText("5MP_UPLOAD");
                        }

                        if (!dhpConfigData.EnableDHP && dicomStoreData.DicomAutoUpload)
                        {
                            Message = Localizer.GetText("ATTENTION") + ": " + Localizer.GetText("IFU_DICOM_AUTOUPLOAD_disclaimer");
                        }

                        if (dhpConfigData.EnableDHP && dicomStoreData.DicomAutoUpload)
                        {
                            Message = Localizer.GetText("5MP_UPLOAD") + ". " + Localizer.GetText("IFU_DICOM_AUTOUPLOAD_disclaimer");
                        }

                    }

                    if (ApplicationData.ProductCode != "NHD" && dicomStoreData.DicomAutoUpload)
                    {
                        Message = Localizer.GetText("ATTENTION") + ": " + Localizer.GetText("IFU_DICOM_AUTOUPLOAD_disclaimer");
                    }
                    break;

            }
        }

        /// <summary>
        /// IsBack is set before onExitPage so MoveToPage skips the push. If the page still holds
        /// edits after the prompt, the switch is skipped. Otherwise the top entry is removed only
        /// while more than one remains, then the new top opens with the current page's data; with
        /// one entry left, that page reopens.
        /// </summary>
        public void NavigatePreviousState()
        {
            try
            {
                IsBack = true;
                onExitPage(isActivepatientSelected: false);

                if (!CurrentPage.InTransaction)
                {

                    if (PageTurner.PageStack.Count > 1)
                    {
                        PageTurner.PageStack.RemoveAt(0);
                    }
                    // An empty stack throws on the index, and the catch goes home.
                    PageTurner.ChangePage(PageTurner.PageStack[0], CurrentPage.Data);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while changing state", e);
                PageTurner.PageStack.Insert(0, Pages.HomePage);
                this.HomeAndBackVisibility = false;
                CurrentPage = PageTurner.GetPage(Pages.HomePage);
                PageTitle(page = Pages.HomePage);
            }
        }
        /// <summary>
        /// Runs before each navigation started by the shell, and reads the stack top as the page
        /// being left. Leaving imaging other than for the active patient ends its edit and stops
        /// the player. Pending edits then prompt Save or Don't save; any other dialog result leaves
        /// the edit open, so the caller's InTransaction check stops the navigation. When the top is
        /// the review page, BeginEdit is called on it.
        /// </summary>
        private void onExitPage(bool isActivepatientSelected)
        {
            try
            {
                if (PageTurner.PageStack[0] == Pages.ImagingPage && !isActivepatientSelected)
                {
                    this.CurrentPage.EndEdit();
                    if (cam != null)
                    {
                        cam.Stop();
                    }
                }

                if (CurrentPage != null && CurrentPage.InTransaction)
                {
                    int result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_UNSAVEDDATA"), Localizer.GetText("SAVE_CONTINUE"), Localizer.GetText("DONT_SAVE"));
                    if (result == (int)CustomDialogResult.OkOrYes)
                    {
                        CurrentPage.EndEdit();

                    }
                    else if (result == (int)CustomDialogResult.NoOrCancel)
                    {
                        CurrentPage.CancelEdit();
                    }

                }

                if (PageTurner.PageStack[0] == Pages.ReviewPage)
                {
                    CurrentPage.BeginEdit();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error on Exiting Page", e);
            }
        }

        /// <summary>
        /// Updates UI Properties
        /// </summary>
        private void Notify(int res)
        {
            // Always runs on the UI dispatcher and waits; a code equal to the last one shown
            // changes nothing. Codes 111, 112 and 114 share one connected text; 110 and 123 show
            // the ErrorCodes description; unlisted codes blank the text with a transparent brush.
            // LastError is updated only when the code changes. The brush keys have to exist in
            // application resources, since FindResource throws otherwise.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (res != previousNotifyRes)
                {
                    previousNotifyRes = res;
                    string description = ErrorCodes.GetErrorMessage(res);
                    switch (res)
                    {
                        case 100: // Device is not connected
                            DeviceStatus = "Device is not connected";
                            DeviceStatusColour = (Brush)Application.Current.FindResource("DarkSecondaryTextColor");
                            break;
                        case 101: // Device in USB 2.0 mode
                            DeviceStatus = "Device connected to USB 2.0";
                            DeviceStatusColour = (Brush)Application.Current.FindResource("DarkSecondaryTextColor");
                            break;
                        case 111: // Device is connected
                        case 112: // Device is capturing images
                        case 114: // Reconnection successful
                            DeviceStatus = "Device Connected";
                            DeviceStatusColour = (Brush)Application.Current.FindResource("LightAccentGreen");
                            break;
                        case 110: // Success but camera stopped
                            DeviceStatus = description;
                            DeviceStatusColour = (Brush)Application.Current.FindResource("LightAccentGreen");
                            break;
                        case 123: // Firmware upload was sucessfull - ShowDialog Messagebox notifies the result
                            DeviceStatus = description;
                            DeviceStatusColour = (Brush)Application.Current.FindResource("DarkSecondaryTextColor");
                            break;
                        default:
                            DeviceStatus = "";
                            DeviceStatusColour = Brushes.Transparent;
                            break;
                    }

                    ErrorCodes.LastError = res;
                }
            }));
        }
        public void ExitApp()
        {
            // The confirmation shows in every mode, but OEM exits whatever the answer.
            int result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_EXIT"), "Yes", "No");
            if (ApplicationData.IsOem || result == (int)CustomDialogResult.OkOrYes)
            {
                try
                {

                    // OEM removes the visit's thumbnails, which also requests shutdown; other
                    // modes only release the imaging tools library.
                    if (ApplicationData.IsOem)
                    {
                        deleteThumbnailsForVisit(CurrentPatient.LatestVisitPath);
                    }
                    else
                    {
                        ImageToolsUtil.Uninitialized();
                    }

                    // VPD always closes the player; other products stop it only when exiting from
                    // the imaging page.
                    if (this.page == Pages.ImagingPage && ApplicationData.ProductCode != "VPD")
                    {
                        if (cam != null)
                            cam.Stop();
                    }
                    else if (ApplicationData.ProductCode == "VPD")
                    {
                        if (cam != null)
                            cam.Close();

                    }


                }
                catch (Exception e)
                {
                    Logger.LogError("Error while exiting application", e);
                }
                finally
                {
                    // The finally block runs even after an error above: the helper verify
                    // processes are killed, shutdown is requested, and the current process is then
                    // killed outright, so the exit does not wait on the shutdown completing.
                    foreach (Process p in Process.GetProcessesByName("Dorvetec.trinethra.DICOMECHOVerify"))
                        p.Kill();
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
            }
            else if (result == 1)
            {
                // A dialog result of 1 while imaging with a player sends status 99 to the page;
                // other answers do nothing.
                if (page == Pages.ImagingPage && cam != null)
                { currentPage.UpdateStatus(99); }
            }


        }

        /// <summary>
        /// Deletes files directly in visitLoc, not in subfolders, whose names contain _TN:
        /// img01_TN.png goes, img01.png stays. A missing folder makes GetFiles throw, which ExitApp
        /// catches before its finally shuts down. An empty path skips deletion, but the cleanup
        /// below still runs.
        /// </summary>
        private void deleteThumbnailsForVisit(String visitLoc)
        {
            if (!String.IsNullOrEmpty(visitLoc))
            {
                String[] imgPaths = Directory.GetFiles(visitLoc);
                foreach (string pth in imgPaths)
                {
                    if (Path.GetFileName(pth).Contains("_TN") && File.Exists(pth))
                        File.Delete(pth);
                }
            }

            // Uninitialize OpenCv library
            ImageToolsUtil.Uninitialized();

            //Request to close Ai Instance and delete all resources
            foreach (Process p in Process.GetProcessesByName("dorvetecAiServerFlask"))
                p.Kill();

            // Kill OEM application instance
            Application.Current.Shutdown();

        }

        /// <summary>
        /// Goes home after onExitPage, and only when the current page holds no edits, passing this
        /// shell's Data.
        /// </summary>
        public void ChangeState(string newState)
        {

            try
            {
                onExitPage(isActivepatientSelected: false);
                if (!CurrentPage.InTransaction)
                    PageTurner.ChangePage(Pages.HomePage, this.Data);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while changing state", e);
            }  

        }



        /// <summary>
        /// The shell keeps no edits of its own; onExitPage calls these hooks on CurrentPage, not on
        /// this object.
        /// </summary>
        public override void BeginEdit()
        {

        }

        public override void EndEdit()
        {
        }

        public override void CancelEdit()
        {
        }
    }
}
