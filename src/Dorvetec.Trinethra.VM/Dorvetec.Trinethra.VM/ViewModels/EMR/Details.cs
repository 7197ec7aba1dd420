/*
 * Drives the visit screen for one patient in a WPF view: assigning Data recalculates age, weight
 * and PMA and, unless an edit is in progress, picks a landing section (new visit, visit history,
 * patient info or editing the current visit) through SetDataForLandingPage. Buttons reach
 * NavigateUser and SaveVisit, which persist visit history through the patient and visit
 * repositories and then either return to visit history or open imaging through GoLive. BeginEdit,
 * EndEdit and CancelEdit share the InTransaction, BasicInfoEdit and VisitInfoEdit flags plus a
 * cloned backup of the patient, and those flags decide whether a save or cancel applies to patient
 * details or to visit information. Export asks for a folder and checks permission and free space,
 * then writes patient and visit JSON and copies or annotates the visit's images on a background
 * task, adding an audit entry on success.
 */
namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    using AdditionalFeatures;
    using Base;
    using Data;
    using EMR;
    using Dorvetec.Trinethra.Loging;
    using Dorvetec.Trinethra.Repositories;
    using Dorvetec.Trinethra.Resources;
    using Dorvetec.Trinethra.Resources.UiElements;
    using Dorvetec.Trinethra.Util;
    using Dorvetec.Trinethra.Validation;
    using Newtonsoft.Json;
    using Repositories.Db;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    ///   This is for Visit Screen
    /// </summary>
    public class Details : BaseViewModel
    {
        /// <summary>
        ///   This deals with capture button for Creating visit, updating visits and Capturing visits
        /// </summary>
        public RelayCommand StartImaging { get; private set; }

        /// <summary>
        ///   This deals with Patient_Demographic page of past visits
        /// </summary>
        public RelayCommand<string> MedInfo { get; set; }

        /// <summary>
        /// Bound to PastVistTabsSelection with a tab key such as "tab1"; only "tab1" reloads images
        /// and the report, the other keys just switch which panel is hidden.
        /// </summary>
        public RelayCommand<string> PastVisitCommand { get; set; }

        /// <summary>
        ///   This deals with capture button under toggle buttons
        /// </summary>
        public RelayCommand StartReview { get; private set; }

        /// <summary>
        /// Enabled only while ViewMode is false; the ViewMode setter raises CanExecuteChanged so
        /// the button follows the edit state without further wiring.
        /// </summary>
        public RelayCommand CloseEditModeCommand { get; private set; }

        /// <summary>
        ///   This deals with edit button of basic Info and visit info
        /// </summary>
        public RelayCommand SaveEditCommand { get; private set; }

        /// <summary>
        ///   This deals with navigation buttons of left section in visit screen
        /// </summary>
        public RelayCommand<string> SettingsSelectionCommand { get; private set; }

        /// <summary>
        ///   This deals with new visit, capture, past visit toggle, save buttons
        /// </summary>
        public RelayCommand<string> NavigationCommand { get; private set; }

        /// <summary>
        ///   Gets or sets Age and DOB check when navigating visit screen from patient Registration.
        /// </summary>
        public RelayCommand AlertMe { get; set; }

        /// <summary>
        /// Runs UpdateDOB, which clears the patient's date of birth and refreshes the Data binding.
        /// </summary>
        public RelayCommand AlertMeAge { get; set; }

        /// <summary>
        /// Runs Export, which asks for confirmation before ExportCurrentVisit opens a folder
        /// picker.
        /// </summary>
        public RelayCommand ExportVisitCommand { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether this data is with Demographic when exporting
        /// </summary>
        public bool ExportWithDemographics
        {
            get
            {
                return this.exportwithdemographics;
            }

            set
            {
                this.exportwithdemographics = value;
                this.OnPropertyChanged("ExportWithDemographics");
            }
        }

        /// <summary>
        /// These four keys are what SetDataForLandingPage compares against and what CurrentSetting
        /// holds afterwards, so any binding on CurrentSetting sees exactly these strings.
        /// </summary>
        private const string NEW_VISIT = "CreateVisitModule";

        private const string PAST_VISIT = "VisitHistoryModule";

        private const string BASIC_INFO = "PatientInfoModule";
        /// <summary>
        /// EDITCURRENTVISIT is only a landing request: SetDataForLandingPage answers it by showing
        /// the NEW_VISIT section with IsEditCurrentVisit set, so the new-visit page is reused to
        /// edit the latest visit.
        /// </summary>
        private const string EDITCURRENTVISIT = "EditCurrentVisitModule";

        /// <summary>
        /// Resolved once in the constructor through Resolver and used for every load and save on
        /// this screen.
        /// </summary>
        private IPatientRepository patientRepo;
        private IVisitRepository visitRepo;
        private IImageRepository imageRepo;

        /// <summary>
        /// Backing object for Data; Weight, PMA, SelectedVisit and ThumbnailSelected write into it,
        /// and the Weight and PMA setters dereference it without a null check, so they may only be
        /// set after Data has been assigned.
        /// </summary>
        private PatientDetails patient;

        ////This has Basic Info(first name, last name,)
        private PatientDetails backup;

        private bool canImage;
        /// <summary>
        /// Set to false in the constructor; when true, the landing page prefers visit history or
        /// patient info and SelectedVisit hides the live-mode button regardless of the visit's
        /// state.
        /// </summary>
        private bool isRemoteSharing;
        private bool savenewvisit;
        /// <summary>
        /// Set only by the EDITCURRENTVISIT landing branch and cleared on every other landing; it
        /// makes Capture save into the existing visit and makes loadPastVisitScreen rebind the tab1
        /// sub-page.
        /// </summary>
        private bool IsEditCurrentVisit;
        /// <summary>
        /// Filled by DOB() as a side effect while WritePatientData builds its JSON, then read right
        /// afterwards to rename the Age key, so DOB() must run before that rename.
        /// </summary>
        private string caption;
        /// <summary>
        /// Shared singleton used only to refuse a new same-day visit while this patient has an
        /// active timer.
        /// </summary>
        private ActiveTimer activeTimer;
        private bool exportwithdemographics;
        /// <summary>
        /// Kilograms for the view; the Weight setter converts back to grams on the patient.
        /// </summary>
        private double? weight;
        private string pma;
        private IList<ImageDetails> imagesCaptured;
        private BaseViewModel currentSubPage;
        private string currentPage;
        private Thumbnail thumbnailSelected;
        private Visibility visibility;
        private bool _pastVisitTabVisibilityTab1;
        private bool _pastVisitTabVisibilityTab2;
        private bool _pastVisitTabVisibilityTab3;
        private bool _pastVisitTabVisibilityTab4;
        private bool nhdDetailsFieldsVisiblity;
        private ObservableCollection<PatientVisitDetails> patientVisit;
        private string _buttonCapture;
        private string _createVisitButton;
        private string exportVisitText;
        private string _buttonName;
        private bool _displayEditMode;
        private bool _displayViewMode;
        private bool _showLiveModeButton;
        private bool isBusy;
        private List<StudyVisitModel> _patientVisits;
        private StudyVisitModel _selectedVisit;
        private ObservableCollection<string> reportFile;
        private bool reportLocVisiblity;
        private bool visitInfoEdit;
        private bool basicInfoEdit;
        /// <summary>
        /// Whole years between the date of birth and now, computed by UpdateAge.
        /// </summary>
        public int ageChecker;
        private PatientVisitDataExportModel patientVisitExportDetails;
        private IList<ReportListModel> reportListData;
        /// <summary>
        /// Chooses between creating a visit ("newvisit") and updating the current one
        /// ("SaveExistingVisit") when saving or ending a visit-info edit; the landing page sets it.
        /// </summary>
        private bool IsNewVisit = true;
        /// <summary>
        /// Created non-null so GetInformationForVisit and the sub-pages always have an object to
        /// work with before any visit is loaded.
        /// </summary>
        private PatientVisitDetails _patientHistory = new PatientVisitDetails();
        private Visit _visitInfo = new Visit();
        private bool _medicalInfo = true;
        private bool _refractionInfo = true;
        private bool _patInfo = true;
        /// <summary>
        /// Key of the selected tab, written by MedicalInfoClick and PastVistTabsSelection; keys
        /// look like "tab1".
        /// </summary>
        private string _currentTab = "tab1";
        /// <summary>
        /// Starts true, so the screen opens read-only and CloseEditModeCommand starts disabled.
        /// </summary>
        private bool viewMode = true;
        private bool focusable = true;
        private bool _visitHistoryBtn = true;

        /// <summary>   Gets or sets the patient shown on the visit screen. </summary>
        public override object Data
        {
            get
            {
                return this.patient;
            }

            set
            {
                // The value must be a non-null PatientDetails: another type fails the cast, and
                // null passes the cast but makes InitDetails throw on the first member access.
                this.patient = (PatientDetails)value;
                // Age, PMA and weight are prepared before the landing page runs so the sections it
                // opens bind to finished values.
                this.InitDetails();
                // InTransaction is true while an edit is open; CancelEdit assigns Data the backup
                // while it is still true, so restoring the patient does not throw the user onto a
                // different section.
                if (!this.InTransaction)
                {
                    this.SetLandingPage();
                }

                this.OnPropertyChanged("Data");
            }
        }

        /// <summary>   Initializes the details of the current patient. </summary>
        private void InitDetails()
        {
            // PMA is re-assigned from the patient and its setter writes the same value back;
            // Weight converts grams to kilograms here and its setter converts back, so
            // CurrentWeight makes one round trip through Conversions.
            this.PMA = this.patient.PMA;
            this.Weight = Conversions.ConvertGramsToKG(this.patient.CurrentWeight);
            this.patient.Age = this.CalculateAge();
        }

        /// <summary>   Calculates the age of the patient. </summary>
        private int? CalculateAge()
        {
            // Falls back on the stored Age when there is no date of birth; with a date of birth
            // the age is recomputed and AgeType records its unit.
            int? age;
            try
            {
                age = this.patient.Age;
                if (this.patient.DateOfBirth.HasValue)
                {
                    age = Conversions.CalculateAge(this.patient.DateOfBirth.Value);
                    // A year count of 0 is replaced by the weeks value with AgeType AgeInWeeks,
                    // while a year count of 4 stays 4 with AgeInYears.
                    if (age == 0)
                    {
                        this.patient.AgeType = AgeType.AgeInWeeks.ToString();
                        age = Conversions.CalculateDobToWeeks(this.patient.DateOfBirth);
                    }
                    else
                    {
                        this.patient.AgeType = AgeType.AgeInYears.ToString();
                    }
                }
                else
                {
                    this.patient.AgeType = AgeType.AgeInYears.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure clears both the age value and its unit rather than leaving a
                // mismatched pair.
                Logger.LogError("Error while Calculating Age in Details screen", ex);
                this.patient.AgeType = null;
                age = null;
            }

            return age;
        }

        public double? Weight
        {
            get
            {
                return this.weight;
            }

            set
            {
                this.weight = value;
                // Writing kilograms pushes grams straight into the patient, so edits in the view
                // reach the object that EndEdit later saves.
                this.patient.CurrentWeight = Conversions.ConvertKgToGrams(this.weight);
                this.OnPropertyChanged("Weight");
            }
        }

        public string PMA
        {
            get
            {
                return this.pma;
            }

            set
            {
                this.pma = value;
                this.patient.PMA = value;
                this.OnPropertyChanged("PMA");
            }
        }

        private bool VisitInfoEdit
        {
            get
            {
                return this.visitInfoEdit;
            }

            set
            {
                this.visitInfoEdit = value;
            }
        }

        private bool BasicInfoEdit
        {
            get
            {
                return this.basicInfoEdit;
            }

            set
            {
                this.basicInfoEdit = value;
            }
        }

        public IList<ImageDetails> ImagesCaptured
        {
            get
            {
                return this.imagesCaptured;
            }

            set
            {
                this.imagesCaptured = value;
                this.OnPropertyChanged("ImagesCaptured");
            }
        }

        public BaseViewModel CurrentSubPage
        {
            get
            {
                return this.currentSubPage;
            }

            set
            {
                this.currentSubPage = value;
                this.OnPropertyChanged("CurrentSubPage");
            }
        }

        public string CurrentSetting
        {
            get
            {
                return this.currentPage;
            }

            set
            {
                // SetDataForLandingPage assigns this several times per call; the guard keeps
                // repeated values from raising extra notifications.
                if (this.currentPage == value)
                {
                    return;
                }

                this.currentPage = value;
                this.OnPropertyChanged("CurrentSetting");
            }
        }

        public bool CanImage
        {
            get
            {
                return this.canImage;
            }

            set
            {
                this.canImage = value;
                this.OnPropertyChanged("CanImage");
            }
        }

        public Thumbnail ThumbnailSelected
        {
            get
            {
                return this.thumbnailSelected;
            }

            set
            {
                this.thumbnailSelected = value;
                // Picking a thumbnail records its image ID and the selected visit's ID on the
                // patient, then opens the gallery only if that visit has images; clearing the
                // selection just notifies. SelectedVisit must be non-null here.
                if (this.thumbnailSelected != null)
                {
                    this.patient.LatestImageId = value.Id;
                    this.patient.LatestVisitId = this.SelectedVisit.VisitID;
                    if (this.SelectedVisit.NoOfVisitImages > 0)
                    {
                        PageTurner.ChangePage(Pages.ImageGalleryPage, this.Data);
                    }
                }

                this.OnPropertyChanged("ThumbnailSelected");
            }
        }

        /// <summary>
        /// MedicalInfo, RefractionInfo and PatInfo are set by MedicalInfoClick so that the flag of
        /// the chosen tab is false and the other two are true.
        /// </summary>
        public bool MedicalInfo
        {
            get
            {
                return this._medicalInfo;
            }

            set
            {
                if (this._medicalInfo == value)
                {
                    return;
                }

                this._medicalInfo = value;
                this.OnPropertyChanged("MedicalInfo");
            }
        }

        public bool RefractionInfo
        {
            get
            {
                return this._refractionInfo;
            }

            set
            {
                if (this._refractionInfo == value)
                {
                    return;
                }

                this._refractionInfo = value;
                this.OnPropertyChanged("RefractionInfo");
            }
        }

        public bool PatInfo
        {
            get
            {
                return this._patInfo;
            }

            set
            {
                if (this._patInfo == value)
                {
                    return;
                }

                this._patInfo = value;
                this.OnPropertyChanged("PatInfo");
            }
        }

        public string CurrentTab
        {
            get
            {
                return this._currentTab;
            }

            set
            {
                if (this._currentTab == value)
                {
                    return;
                }

                this._currentTab = value;
                this.OnPropertyChanged("CurrentTab");
                if (this._currentTab.Length > 5)
                {
                    throw new Exception("too many characters");
                }
            }
        }

        public Visibility Visibility
        {
            get
            {
                return this.visibility;
            }

            set
            {
                this.visibility = value;
                this.OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// PastVistTabsSelection sets exactly one of these four flags to false, the one for the
        /// chosen tab, and the other three to true.
        /// </summary>
        public bool PastVisitTabVisibilityTab1
        {
            get
            {
                return this._pastVisitTabVisibilityTab1;
            }

            set
            {
                this._pastVisitTabVisibilityTab1 = value;
                this.OnPropertyChanged("PastVisitTabVisibilityTab1");
            }
        }

        public bool PastVisitTabVisibilityTab2
        {
            get
            {
                return this._pastVisitTabVisibilityTab2;
            }

            set
            {
                this._pastVisitTabVisibilityTab2 = value;
                this.OnPropertyChanged("PastVisitTabVisibilityTab2");
            }
        }

        public bool PastVisitTabVisibilityTab3
        {
            get
            {
                return this._pastVisitTabVisibilityTab3;
            }

            set
            {
                this._pastVisitTabVisibilityTab3 = value;
                this.OnPropertyChanged("PastVisitTabVisibilityTab3");
            }
        }

        public bool PastVisitTabVisibilityTab4
        {
            get
            {
                return this._pastVisitTabVisibilityTab4;
            }

            set
            {
                this._pastVisitTabVisibilityTab4 = value;
                this.OnPropertyChanged("PastVisitTabVisibilityTab4");
            }
        }

        public bool NhdDetailsFieldsVisiblity
        {
            get
            {
                return this.nhdDetailsFieldsVisiblity;
            }

            set
            {
                this.nhdDetailsFieldsVisiblity = value;
                this.OnPropertyChanged("NhdDetailsFieldsVisiblity");
            }
        }

        public PatientVisitDetails PatientHistory
        {
            get
            {
                return this._patientHistory;
            }

            set
            {
                // Assigning the same instance again raises nothing, so changes made inside the
                // current PatientHistory need their own notification.
                if (ReferenceEquals(this._patientHistory, value))
                {
                    return;
                }

                this._patientHistory = value;
                this.OnPropertyChanged("PatientHistory");
            }
        }

        public StudyVisitModel SelectedVisit
        {
            get
            {
                return this._selectedVisit;
            }

            set
            {
                this._selectedVisit = value;
                if (this._selectedVisit != null)
                {
                    // While sharing remotely the live-mode button is always hidden; otherwise it
                    // follows the visit's IsActive, which the landing page sets for a visit dated
                    // today.
                    if (this.isRemoteSharing)
                    {
                        this.ShowLiveModeButton = !this.isRemoteSharing;
                    }
                    else
                    {
                        this.ShowLiveModeButton = value.IsActive;
                    }

                    // Copies the visit's path, ID and date onto the patient, which is where
                    // GoLive, export and thumbnail selection read the current visit from.
                    if (this.patient != null)
                    {
                        this.patient.LatestVisitPath = this._selectedVisit.VisitLocation;
                        this.patient.LatestVisitId = this._selectedVisit.VisitID;
                        this.patient.LatestVisit = this._selectedVisit.VisitDate;
                    }
                }

                this.OnPropertyChanged("SelectedVisit");
            }
        }

        public List<StudyVisitModel> PatientVisits
        {
            get
            {
                return this._patientVisits;
            }

            set
            {
                this._patientVisits = value;
                this.OnPropertyChanged("PatientVisits");
            }
        }

        public ObservableCollection<PatientVisitDetails> PatientVisit
        {
            get
            {
                return this.patientVisit;
            }

            set
            {
                this.patientVisit = value;
                this.OnPropertyChanged("PatientVisit");
            }
        }

        public Visit VisitInfo
        {
            get
            {
                return this._visitInfo;
            }

            set
            {
                // Same reference guard as PatientHistory: in-place edits to the current Visit
                // raise nothing.
                if (ReferenceEquals(this._visitInfo, value))
                {
                    return;
                }

                this._visitInfo = value;
                this.OnPropertyChanged("VisitInfo");
            }
        }

        public string ButtonCapture
        {
            get
            {
                return this._buttonCapture;
            }

            set
            {
                this._buttonCapture = value;
                this.OnPropertyChanged("ButtonCapture");
            }
        }

        public string CreateVisitButton
        {
            get
            {
                return this._createVisitButton;
            }

            set
            {
                this._createVisitButton = value;
                this.OnPropertyChanged("CreateVisitButton");
            }
        }

        public string ExportVisitText
        {
            get
            {
                return this.exportVisitText;
            }

            set
            {
                this.exportVisitText = value;
                this.OnPropertyChanged("ExportVisitText");
            }
        }

        public string ButtonName
        {
            get
            {
                return this._buttonName;
            }

            set
            {
                this._buttonName = value;
                this.OnPropertyChanged("ButtonName");
            }
        }

        public override bool InTransaction { get; set; }

        public bool ViewMode
        {
            get
            {
                return this.viewMode;
            }

            set
            {
                this.viewMode = value;
                this.OnPropertyChanged("ViewMode");
                // Refreshes the close-edit button; CloseEditModeCommand must exist before ViewMode
                // is assigned, or this line throws.
                this.CloseEditModeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool Focusable
        {
            get
            {
                return this.focusable;
            }

            set
            {
                this.focusable = value;
                this.OnPropertyChanged("Focusable");
            }
        }

        public bool DisplayEditMode
        {
            get
            {
                return this._displayEditMode;
            }

            set
            {
                this._displayEditMode = value;
                this.OnPropertyChanged("DisplayEditMode");
            }
        }

        public bool DisplayViewMode
        {
            get
            {
                return this._displayViewMode;
            }

            set
            {
                this._displayViewMode = value;
                this.OnPropertyChanged("DisplayViewMode");
            }
        }

        public bool VisitHistoryBtn
        {
            get
            {
                return this._visitHistoryBtn;
            }

            set
            {
                this._visitHistoryBtn = value;
                this.OnPropertyChanged("VisitHistoryBtn");
            }
        }

        public bool ShowLiveModeButton
        {
            get
            {
                return this._showLiveModeButton;
            }

            set
            {
                this._showLiveModeButton = value;
                this.OnPropertyChanged("ShowLiveModeButton");
            }
        }

        public List<string> GenderList { get; set; }

        public List<string> MedicationYears { get; set; }

        public PatientVisitDataExportModel PatientVisitExportDetails
        {
            get
            {
                return this.patientVisitExportDetails;
            }

            set
            {
                this.patientVisitExportDetails = value;
                this.OnPropertyChanged("patientVisitExportDetails");
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.isBusy == value)
                {
                    return;
                }

                this.isBusy = value;
                // A second notification named Cursor goes out with IsBusy so anything bound to
                // that name refreshes with the busy state.
                this.OnPropertyChanged("IsBusy");
                this.OnPropertyChanged("Cursor");
            }
        }

        public bool ReportLocVisiblity
        {
            get
            {
                return this.reportLocVisiblity;
            }

            set
            {
                this.reportLocVisiblity = value;
                this.OnPropertyChanged("ReportLocVisiblity");
            }
        }

        public IList<ReportListModel> ReportListData
        {
            get
            {
                return this.reportListData;
            }

            set
            {
                this.reportListData = value;
                this.OnPropertyChanged("ReportListData");
            }
        }

        public ObservableCollection<string> ReportFile
        {
            get
            {
                return this.reportFile;
            }

            set
            {
                this.reportFile = value;
                this.OnPropertyChanged("ReportFile");
            }
        }

        /// <summary>   Gets the latest report of the visit. </summary>
        private ObservableCollection<string> GetReportList(string fileLocation)
        {
            try
            {
                // No report location hides the report area and returns null.
                if (string.IsNullOrEmpty(fileLocation))
                {
                    this.ReportLocVisiblity = false;
                    return null;
                }

                if (Directory.Exists(fileLocation))
                {
                    // Only the newest file in the folder by last-write time is kept, whatever its
                    // extension, so ReportListData ends up with zero or one entry and
                    // ReportLocVisiblity shows whether it found one.
                    this.ReportFile.Clear();
                    FileInfo latestReport = new DirectoryInfo(fileLocation).GetFiles()
                        .OrderByDescending(f => f.LastWriteTime)
                        .FirstOrDefault();
                    var reports = new List<ReportListModel>();
                    if (latestReport != null && !string.IsNullOrEmpty(latestReport.FullName))
                    {
                        reports.Add(new ReportListModel { Report_Path = latestReport.FullName });
                    }

                    this.ReportListData = reports;
                    if (this.ReportListData.Count > 0)
                    {
                        this.ReportLocVisiblity = true;
                    }
                    else
                    {
                        this.ReportLocVisiblity = false;
                    }

                    return this.reportFile;
                }

                // A location that does not exist as a folder is treated like no report.
                this.ReportLocVisiblity = false;
                return null;
            }
            catch (Exception ex)
            {
                // Any I/O failure is logged and the report area hidden instead of propagating to
                // the tab switch.
                Logger.LogError("Error while displaying generated report in details screen", ex);
                this.ReportLocVisiblity = false;
                return null;
            }
        }

        /// <summary>
        /// Image count of the newest visit only, set in SetLandingPage.
        /// </summary>
        public int PatientImagesCount { get; private set; }

        /// <summary>
        /// Holds the int from GetTotalReportCount, or 0 when the patient has no visits.
        /// </summary>
        public object PatientReportsCount { get; private set; }

        public RelayCommand StudyProfileViewLoadEvnt { get; private set; }

        public RelayCommand SelectedVisitDateTimeChangedEvent { get; private set; }

        public RelayCommand<int> VisitDateClick { get; private set; }

        public ActivePatient ActiveCurrentPatient { get; set; }

        /// <summary>   Initializes a new instance of the Details class. </summary>

        public Details()
        {
            // Repositories and commands are created first; later steps such as ReportFile and
            // CapturedImages must exist before any tab switch clears or fills them.
            this.CanImage = true;
            this.patientRepo = Resolver.Resolve<IPatientRepository>();
            this.visitRepo = Resolver.Resolve<IVisitRepository>();
            this.imageRepo = Resolver.Resolve<IImageRepository>();
            this.StartImaging = new RelayCommand(this.GoLive);
            this.StartReview = new RelayCommand(this.GoReview);
            this.AlertMe = new RelayCommand(this.UpdateAge);
            this.AlertMeAge = new RelayCommand(this.UpdateDOB);
            // Created empty here because GetReportList and PastVistTabsSelection call Clear on it
            // without a null check.
            this.ReportFile = new System.Collections.ObjectModel.ObservableCollection<string>();
            this.GenderList = this.LoadGenderOptions();
            this.MedicationYears = this.LoadYearOptions();
            this.DisplayEditMode = true;
            this.DisplayViewMode = false;
            this.Visibility = Visibility.Hidden;
            this.ButtonName = Localizer.GetText("EDIT");
            this.ButtonCapture = Localizer.GetText("CAPTURE");
            this.CreateVisitButton = Localizer.GetText("SAVE");
            this.ExportVisitText = Localizer.GetText("EXPORT");
            this.ActiveCurrentPatient = new ActivePatient();
            this.MedInfo = new RelayCommand<string>(this.MedicalInfoClick);

            this.SettingsSelectionCommand = new RelayCommand<string>(this.SetDataForLandingPage);
            this.SaveEditCommand = new RelayCommand(this.ChangeMode);
            this.PastVisitCommand = new RelayCommand<string>(this.PastVistTabsSelection);

            this.NavigationCommand = new RelayCommand<string>(this.NavigateUser);
            this.ExportVisitCommand = new RelayCommand(this.Export);
            this.isRemoteSharing = false;
            // LoadThumbnails clears and refills this list, so it has to exist before the first
            // tab1 selection.
            this.CapturedImages = new ObservableCollection<Thumbnail>();
            // The predicate reads ViewMode each time CanExecute is queried, so the button is live
            // only while editing.
            this.CloseEditModeCommand = new RelayCommand(this.CloseEditMode, () => !this.ViewMode);
            this.PatInfo = false;
            this.MedicalInfo = true;
            this.RefractionInfo = true;
            // The setter runs while the patient is still null, so only ShowLiveModeButton is
            // updated, from the empty model's IsActive.
            this.SelectedVisit = new StudyVisitModel();

            // Starts with the tab1 panel selected, matching the initial CurrentTab of "tab1".
            this.PastVisitTabVisibilityTab1 = false;
            this.PastVisitTabVisibilityTab2 = true;
            this.PastVisitTabVisibilityTab3 = true;
            this.PastVisitTabVisibilityTab4 = true;

            // Both the view's load event and a change of the selected visit date reload the
            // selected visit's details and its tab1 data.
            this.StudyProfileViewLoadEvnt = new RelayCommand(this.loadPastVisitScreen);
            this.SelectedVisitDateTimeChangedEvent = new RelayCommand(this.loadPastVisitScreen);
            this.VisitDateClick = new RelayCommand<int>(this.GetInformationForVisit);
            this.SettingsSelectionCommand = new RelayCommand<string>(this.SetDataForLandingPage);
            // Stores a static callback on Conversions that points at this instance's CalculatePMA;
            // each new Details replaces it, so the latest instance is the one called.
            Conversions.GetPMAcalculation = () => this.CalculatePMA();
            // Shared timer tracker consulted before allowing another visit on the same day.
            this.activeTimer = ActiveTimer.GetInstance;
        }

        private List<string> LoadYearOptions()
        {
            // Fixed labels returned in this order; unlike the gender list they are not passed
            // through Localizer.
            List<string> ageInyears = new List<string>();
            ageInyears.Add("< 1 year");
            ageInyears.Add("1-2 years");
            ageInyears.Add("3-5 Years");
            ageInyears.Add("5 > Above");
            return ageInyears;
        }

        private List<string> LoadGenderOptions()
        {
            // Localized gender labels in the order male, female, other.
            List<string> GenderList = new List<string>();
            GenderList.Add(Localizer.GetText("MALE"));
            GenderList.Add(Localizer.GetText("FEMALE"));
            GenderList.Add(Localizer.GetText("OTHER"));
            return GenderList;
        }

        private void Export()
        {
            // Only an OkOrYes answer starts the export; any other result leaves everything
            // untouched.
            if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("Dialog_data_export"), "Yes", "No") == (int)CustomDialogResult.OkOrYes)
            {
                this.ExportCurrentVisit();
            }
        }

        /// <summary>   Exports the current visit. </summary>

        private void ExportCurrentVisit()
        {
            string SelectedPath = "";

            bool exportRes;

            try
            {
                SelectedPath = "";

                double FreeSpace = 0;

                double SecureSpace = 0;
                // Dialog to get the save location for exporting the visits.
                using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Cancelling the folder picker logs and returns before any check or write;
                    // free space is measured on the root of the chosen path, e.g. the drive
                    // holding the folder.
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SelectedPath = folderBrowserDialog.SelectedPath.ToString();
                        FreeSpace = FileHelper.GetTotalFreeSpace(Path.GetPathRoot(SelectedPath));
                    }
                    else
                    {
                        Logger.LogInfo("Export aborted by the user", null);
                        return;
                    }
                }

                // A probe file is written to confirm access before anything else touches the
                // folder.
                if (!HasWritePermissionOnDir(SelectedPath))
                {
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));
                    return;
                }

                // A non-empty target folder needs an extra confirmation, since files there may be
                // overwritten.
                if (Directory.EnumerateFileSystemEntries(SelectedPath).Any())
                {
                    if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("FILE_ALREADY_EXISTS"), "Yes", "No") != (int)CustomDialogResult.OkOrYes)
                    {
                        return;
                    }
                }
                // Export always targets patient.LatestVisitId, which SelectedVisit and
                // ThumbnailSelected keep pointing at the visit being viewed.
                PatientVisitExportDetails = patientRepo.GetPatientAndVisitDetailsByVisitID(patient.LatestVisitId);

                // The demographics choice is stored on the visit before any files are written.
                if (ExportWithDemographics)
                {
                    this.visitRepo.UpdateExportStatus(this.PatientVisitExportDetails.VisitID, "true");
                }
                else
                {
                    this.visitRepo.UpdateExportStatus(this.PatientVisitExportDetails.VisitID, "false");
                }

                if (Directory.Exists(this.PatientVisitExportDetails.VisitLocation))
                {
                    SecureSpace += FileHelper.GetDirectorySize(new DirectoryInfo(this.PatientVisitExportDetails.VisitLocation));
                }

                // Adds a ten percent margin to the visit folder's size: a size of 200 becomes 220
                // before it is compared with free space, in whatever unit FileHelper returns; a
                // size of 1 or less gets no margin.
                if (SecureSpace > 1)
                {
                    SecureSpace += (SecureSpace * 0.1);
                }

                if (SecureSpace > FreeSpace)
                {
                    // The alert text includes the required size so the user knows how much space
                    // to free.
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ALERT"), Localizer.GetText("EXPORT_SPACE_UNAVAILABLE") + "  " + SecureSpace.ToString());
                    SelectedPath = "";
                    return;
                }

                if (this.PatientVisitExportDetails != null)
                {
                    // exportRes is captured by both lambdas: the background task sets it and the
                    // continuation reads it once the task has finished.
                    exportRes = false;
                    // The wait cursor stays until the continuation resets it.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The continuation is scheduled on the synchronization context of the calling
                    // thread, so the cursor reset and the dialogs run on that thread instead of
                    // the worker.
                    Task.Factory.StartNew(() => { exportRes = this.doExportVisit(SelectedPath); }).ContinueWith(t =>
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        if (exportRes)
                        {
                            // The audit entry is written only after a successful copy, with the
                            // chosen folder as its value.
                            this.UpdateAuditLog(SelectedPath);
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("DATA_EXPORTED_SUCCESSFULLY"), "Icons/Transparent/register.png");
                        }
                        else
                        {
                            DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));
                        }
                    }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("NO_DATA_FOUND"), "Icons/Transparent/register.png");
                }
            }
            catch (Exception ex)
            {
                // Only failures in the synchronous part land here; failures inside the background
                // work are caught by doExportVisit and reported through its false result.
                Logger.LogError("Exception during Export Patient details.", ex);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>   Does export visit. </summary>

        private bool doExportVisit(string selectedPath)
        {
            try
            {
                int imageCount = 1;
                // Builds <chosen folder>\<FullName>_<MRN>, e.g. D:\Out\First Last_M42, and creates
                // it when missing.
                string TempFilePath = selectedPath +
                Path.DirectorySeparatorChar + this.patient.FullName + "_" + this.patient.MRN;
                if (!Directory.Exists(TempFilePath))
                {
                    Directory.CreateDirectory(TempFilePath);
                }
                // Patient data sits beside the visit folders and is recreated on every export.
                string PatientFilePath = TempFilePath + @"\PatientData.txt";

                // The visit folder is named from the visit timestamp, so a visit at 14:05:09 gets
                // a name ending in 140509 and repeated exports of one visit reuse the same folder.
                string VisitPath = TempFilePath + Path.DirectorySeparatorChar
                    + this.patient.LatestVisit.ToString("yyyyMMddHHmmss");
                if (!Directory.Exists(VisitPath))
                {
                    Directory.CreateDirectory(VisitPath);
                }

                string VisitDataPath = VisitPath + @"\VisitData.txt";

                this.WritePatientData(PatientFilePath, this.PatientVisitExportDetails);
                this.WriteVisitData(VisitDataPath, this.PatientVisitExportDetails);

                // Images are looked up by the same visit ID used to fetch the export data.
                List<ImageDetails> VisitImagesPath = patientRepo.GetImagePath(patient.LatestVisitId);
                
                if (VisitImagesPath != null && VisitImagesPath.Count > 0)
                {
                    string VisitImagesFloder = VisitPath + @"\Images\";
                    if (!Directory.Exists(VisitImagesFloder))
                    {
                        Directory.CreateDirectory(VisitImagesFloder);
                    }

                    // The RAW source folder is taken from the directory of the first image in the
                    // list, so all images of the visit are expected to share that directory.
                    string SourceRawImageFolder = Path.GetDirectoryName(VisitImagesPath.Select(m => m.ImageName).FirstOrDefault()) +
                    Path.DirectorySeparatorChar + "RAW";

                    string DestinationRawImageFolder = VisitImagesFloder + "RAW";

                    string NeoReport = VisitPath + @"\Report\";
                    // The Report folder next to the first image is copied into the visit's Report
                    // subfolder.
                    ContentFormater.CopyFolder(Path.GetDirectoryName(VisitImagesPath.Select(m => m.ImageName).FirstOrDefault()) + @"\Report", NeoReport, true);

                    foreach (ImageDetails image in VisitImagesPath)
                    {
                        // Videos and files missing on disk are skipped and do not advance the
                        // counter, so exported names stay consecutive.
                        if (image.IsVideo == false && File.Exists(image.ImageName))
                        {
                            // The exported name is built from mode, focus, laterality and the
                            // running counter, e.g. the third image passed gets counter 3.
                            string name = ImageUtil.CreateImageName(VisitPath, image.OperatingMode, image.Imagefocus,
                                image.Laterality, imageCount);
                            if (File.Exists(VisitImagesFloder + name))
                            {
                                continue;
                            }

                            // With demographics the image is redrawn with name, MRN, visit date
                            // and laterality burned in; without them the original file is copied
                            // unchanged.
                            if (this.ExportWithDemographics)
                            {
                                // Font size is 25 by default and 50 for one player type; the text
                                // positions are chosen per player type below.
                                int fontSizeForExport = 25;
                               
                                PointF nameLocation = new PointF(1f, 10f);
                                PointF mrnLocation = new PointF(1f, 60f);
                                PointF dateLocation;
                                PointF lateralityLocation;
                              
                                string nameOnImage = this.PatientVisitExportDetails.FirstName + " " + this.PatientVisitExportDetails.LastName;
                                string mrnNumberOnImage = "MRN: " + this.PatientVisitExportDetails.MRN;
                                string date = "Date: " + this.PatientVisitExportDetails.VisitDate.ToString();
                                if (ImageBuffers.PlayerType == Products.NHDSE || ImageBuffers.PlayerType == Products.NHDCM)
                                {
                                    dateLocation = new PointF(2488f, 10f);
                                    lateralityLocation = new PointF(2488f, 60f);
                                    PointF additionalInformation = new PointF(2488f, 120f);
                                } else if(ImageBuffers.PlayerType == Products.NeoHD)
                                {  fontSizeForExport = 50; 
                                   nameLocation = new PointF(1f, 10f);
                                   mrnLocation = new PointF(1f, 90f);
                                   dateLocation = new PointF(1f, 170f);
                                   lateralityLocation = new PointF(1f, 250f);
                                   PointF additionalInformation = new PointF(1f, 330f);
                                }
                                else
                                {
                                    dateLocation = new PointF(1f, 120f);
                                    lateralityLocation = new PointF(1f, 180f);
                                    PointF additionalInformation = new PointF(1f, 240f);
                                }
                                string laterality = image.Laterality;
                                // The bitmap, graphics and font are disposed by their using
                                // blocks, so the source file is released once the annotated copy
                                // has been saved.
                                using (Bitmap imageToEdit = (Bitmap)Bitmap.FromFile(image.ImageName))
                                using (Graphics graphics = Graphics.FromImage(imageToEdit))
                                {
                                    using (Font font = new Font("arial", fontSizeForExport, System.Drawing.FontStyle.Regular))
                                    {
                                        graphics.DrawString(nameOnImage, font, Brushes.White, nameLocation);
                                        graphics.DrawString(mrnNumberOnImage, font, Brushes.White, mrnLocation);
                                        graphics.DrawString(date, font, Brushes.White, dateLocation);
                                        graphics.DrawString(laterality, font, Brushes.White, lateralityLocation);
                                    }

                                    // The annotated copy is saved under the generated name with a
                                    // .jpeg suffix.
                                    imageToEdit.Save(VisitImagesFloder + name + ".jpeg");
                                }
                            }
                            else
                            {
                                // The plain copy keeps the source file's extension and overwrites
                                // any file of the same name.
                                var imageInfo = new FileInfo(image.ImageName);
                                imageInfo.CopyTo(string.Format("{0}{1}{2}", VisitImagesFloder, name, imageInfo.Extension), true);
                            }
                            imageCount++;
                        }
                    }

                    //Do it for RAW Images
                    imageCount = 1;
                    if (Directory.Exists(SourceRawImageFolder))
                    {
                        if (!Directory.Exists(DestinationRawImageFolder)) { Directory.CreateDirectory(DestinationRawImageFolder); }

                        foreach (ImageDetails image in VisitImagesPath)
                        {
                            if (image.IsVideo == false)
                            {
                                string name = ImageUtil.CreateImageName(VisitPath, image.OperatingMode, image.Imagefocus,
                                        image.Laterality, imageCount);
                                // Each RAW source is <RAW folder>\<image file name without
                                // extension>.bmp, e.g. img7.jpg maps to RAW\img7.bmp; missing RAW
                                // files are skipped but still advance the counter.
                                var sourceRawImage = string.Format("{0}{1}{2}.bmp", SourceRawImageFolder, Path.DirectorySeparatorChar, Path.GetFileNameWithoutExtension(image.ImageName));

                                if (File.Exists(sourceRawImage))
                                {
                                    var destinationRawImageName = string.Format("{0}{1}{2}.bmp", DestinationRawImageFolder, Path.DirectorySeparatorChar, name);
                                    File.Copy(sourceRawImage, destinationRawImageName, true);
                                }
                                imageCount++;
                            }
                        }
                    }
                }

                // A visit without images still counts as success once both text files are written.
                return true;
            }
            catch (Exception)
            {
                // Any failure turns into false, which the continuation reports with the
                // access-denied message.
                Logger.LogError("Error while exporting a visit", null);
                return false;
            }
        }

        /// <summary>   Updates the audit log. </summary>

        private void UpdateAuditLog(string exportedPathLocation)
        {
            // The column name records whether demographics were included, the key is the exported
            // visit's ID and the new value is the target folder.
            string exportedType = "VisitExport";
            if (this.ExportWithDemographics)
            {
                exportedType = "VisitExportWithDemographics";
            }

            var data = new AuditTrailModel
            {
                TableName = "PatientVisit",
                PrimaryKey = this.patient.LatestVisitId.ToString(),
                ColumnName = exportedType,
                NewValue = exportedPathLocation,
                OldValue = string.Empty,
                Date = DateTime.Now
            };
            new SettingsRepository().AddAuditLogs(data);
        }

        /// <summary>   Writes a patient data. </summary>

        private void WritePatientData(string FilePath, PatientVisitDataExportModel PatientVisitData)
        {
            // One product code gets a short JSON with contact fields; the code compared here gets
            // an extended one with weights, age, POG, PMA and the clinical fields.
            if (ApplicationData.ProductCode != "NHD")
            {
                using (StreamWriter WriteStrm = File.CreateText(FilePath))
                {
                    // Null strings become empty strings and the date of birth uses the current
                    // culture's default format, or empty when absent.
                    var json = JsonConvert.SerializeObject(new
                    {
                        MRN = PatientVisitData.MRN,
                        FirstName = PatientVisitData.FirstName,
                        LastName = PatientVisitData.LastName,
                        Gender = PatientVisitData.Gender == null ? string.Empty : PatientVisitData.Gender,
                        DateOfBirth = PatientVisitData.DateOfBirth.HasValue ? PatientVisitData.DateOfBirth.Value.ToString() : "",
                        Email = PatientVisitData.Email == null ? string.Empty : PatientVisitData.Email,
                        Mobile = PatientVisitData.Mobile == null ? string.Empty : PatientVisitData.Mobile,
                        Phone = PatientVisitData.Phone == null ? string.Empty : PatientVisitData.Phone,
                        City = PatientVisitData.City == null ? string.Empty : PatientVisitData.City,
                        State = PatientVisitData.State == null ? string.Empty : PatientVisitData.State,
                        Country = PatientVisitData.Country == null ? string.Empty : PatientVisitData.Country,
                        AddressLine1 = PatientVisitData.AddressLine1 == null ? string.Empty : PatientVisitData.AddressLine1,
                        AddressLine2 = PatientVisitData.AddressLine2 == null ? string.Empty : PatientVisitData.AddressLine2,
                        Zip = PatientVisitData.Zip == null ? string.Empty : PatientVisitData.Zip
                    }, Newtonsoft.Json.Formatting.Indented);

                    WriteStrm.Write(json);
                }
            }
            else
            {
                using (StreamWriter WriteStrm = File.CreateText(FilePath))
                {
                    var MRN = PatientVisitData.MRN;
                    var FirstName = PatientVisitData.FirstName;
                    var LastName = PatientVisitData.LastName;
                    var ParentName = PatientVisitData.ParentName;
                    var Gender = PatientVisitData.Gender == null ? string.Empty : PatientVisitData.Gender;
                    // DOB returns years or weeks and sets caption to match, which the Age key
                    // rename below depends on.
                    var Age = DOB(PatientVisitData.DateOfBirth);
                    var POG = PatientVisitData.POG == null ? string.Empty : PatientVisitData.POG;
                    // Weights are stored in grams and written as kilograms with a " Kg(s)" suffix.
                    var BirthWeight = (Conversions.ConvertGramsToKG(PatientVisitData.BirthWeight)).ToString() + " Kg(s)";
                    var CurrentWeight = (Conversions.ConvertGramsToKG(PatientVisitData.CurrentWeight)).ToString() + " Kg(s)";
                    var DateOfBirth = PatientVisitData.DateOfBirth.HasValue ? PatientVisitData.DateOfBirth.Value.ToString() : "";
                    var PMA = PatientVisitData.PMA == null ? string.Empty : PatientVisitData.PMA;
                    var Email = PatientVisitData.Email == null ? string.Empty : PatientVisitData.Email;
                    var Mobile = PatientVisitData.Mobile == null ? string.Empty : PatientVisitData.Mobile;
                    var Phone = PatientVisitData.Phone == null ? string.Empty : PatientVisitData.Phone;
                    var City = PatientVisitData.City == null ? string.Empty : PatientVisitData.City;
                    var State = PatientVisitData.State == null ? string.Empty : PatientVisitData.State;
                    var Country = PatientVisitData.Country == null ? string.Empty : PatientVisitData.Country;
                    var AddressLine1 = PatientVisitData.AddressLine1 == null ? string.Empty : PatientVisitData.AddressLine1;
                    var AddressLine2 = PatientVisitData.AddressLine2 == null ? string.Empty : PatientVisitData.AddressLine2;
                    var Zip = PatientVisitData.Zip == null ? string.Empty : PatientVisitData.Zip;
                    var ReferredDoctor = PatientVisitData.ReferredDoctor == null ? string.Empty : PatientVisitData.ReferredDoctor;
                    var ReadingDoctor = PatientVisitData.ReadingDoctor == null ? string.Empty : PatientVisitData.ReadingDoctor;
                    var Pathology = PatientVisitData.Pathology == null ? string.Empty : PatientVisitData.Pathology;
                    var Classification = PatientVisitData.Classification == null ? string.Empty : PatientVisitData.Classification;
                    var Operator = PatientVisitData.Operator == null ? string.Empty : PatientVisitData.Operator;
                    var Location = PatientVisitData.Location == null ? string.Empty : PatientVisitData.Location;

                    
                    // Property names of the anonymous object become the JSON keys, so renaming a
                    // local changes the exported file.
                    var json = JsonConvert.SerializeObject(new
                    {
                        MRN,
                        FirstName,
                        LastName,
                        ParentName,
                        Gender,
                        Age,
                        POG,
                        BirthWeight,
                        CurrentWeight,
                        DateOfBirth,
                        PMA,
                        Email,
                        Mobile,
                        Phone,
                        City,
                        State,
                        Country,
                        AddressLine1,
                        AddressLine2,
                        Zip,
                        ReferredDoctor,
                        ReadingDoctor,
                        Pathology,
                        Classification,
                        Operator,
                        Location
                    }, Formatting.Indented);

                    // Puts the unit into the key: with caption "weeks" the text "Age": becomes
                    // "Age(weeks)":; with no date of birth the caption is empty and the key stays
                    // "Age" with value 0.
                    json = String.IsNullOrEmpty(this.caption) ? json : json.Replace("\"Age\":", "\"Age(" + this.caption + ")\":");

                    WriteStrm.Write(json);
                }
            }
        }
        private int DOB(DateTime? dob_dt)
        {
            // Cleared first so a caption from an earlier export cannot survive a patient with no
            // date of birth.
            this.caption = "";
            if (dob_dt.HasValue == false) { return 0; }
            else
            {
                int age = Conversions.CalculateAge((DateTime)dob_dt);

                // A year count of 0 switches to weeks with caption "weeks"; any other count is
                // returned as years.
                if (age == 0)
                {
                    this.caption = "weeks";
                    return (Conversions.CalculateDobToWeeks(dob_dt));
                }
                else
                {
                    this.caption = "Years";
                    return age;
                }
            }
        }

        /// <summary>   Writes a visit data. </summary>

        private void WriteVisitData(string FilePath, PatientVisitDataExportModel PatientVisitData)
        {
            // The visit date uses a fixed day-month-year 24-hour format, unlike the
            // culture-dependent date of birth in the patient file; null strings become empty and
            // non-string fields are written as they are.
            using (StreamWriter stream = File.CreateText(FilePath))
            {
                var json = JsonConvert.SerializeObject(new
                {
                    VisitDate = PatientVisitData.VisitDate.ToString("dd-MM-yyyy HH:mm:ss"),
                    Complaint = PatientVisitData.Complaint == null ? string.Empty : PatientVisitData.Complaint,
                    OSFindings = PatientVisitData.OSFindings == null ? string.Empty : PatientVisitData.OSFindings,
                    ODFindings = PatientVisitData.ODFindings == null ? string.Empty : PatientVisitData.ODFindings,
                    Recommendation = PatientVisitData.Recommendation == null ? string.Empty : PatientVisitData.Recommendation,
                    CataractLeftYears = PatientVisitData.CataractLeftYears == null ? string.Empty : PatientVisitData.CataractLeftYears,
                    CataractRightYears = PatientVisitData.CataractRightYears == null ? string.Empty : PatientVisitData.CataractRightYears,
                    CataractNotes = PatientVisitData.CataractNotes == null ? string.Empty : PatientVisitData.CataractNotes,
                    GlaucomaLeftYears = PatientVisitData.GlaucomaLeftYears == null ? string.Empty : PatientVisitData.GlaucomaLeftYears,
                    GlaucomaRightYears = PatientVisitData.GlaucomaRightYears == null ? string.Empty : PatientVisitData.GlaucomaRightYears,
                    GlaucomaNotes = PatientVisitData.GlaucomaNotes == null ? string.Empty : PatientVisitData.GlaucomaNotes,
                    RetinopathyLeftYears = PatientVisitData.RetinopathyLeftYears == null ? string.Empty : PatientVisitData.RetinopathyLeftYears,
                    RetinopathyRightYears = PatientVisitData.RetinopathyRightYears == null ? string.Empty : PatientVisitData.RetinopathyRightYears,
                    RetinopathyNotes = PatientVisitData.RetinopathyNotes == null ? string.Empty : PatientVisitData.RetinopathyNotes,
                    DiabetesYears = PatientVisitData.DiabetesYears == null ? string.Empty : PatientVisitData.DiabetesYears,
                    DiabetesNotes = PatientVisitData.DiabetesNotes == null ? string.Empty : PatientVisitData.DiabetesNotes,
                    HeartDiseaseYears = PatientVisitData.HeartDiseaseYears == null ? string.Empty : PatientVisitData.HeartDiseaseYears,
                    HeartDiseaseNotes = PatientVisitData.HeartDiseaseNotes == null ? string.Empty : PatientVisitData.HeartDiseaseNotes,
                    HyperTensionYears = PatientVisitData.HyperTensionYears == null ? string.Empty : PatientVisitData.HyperTensionYears,
                    HyperTensionNotes = PatientVisitData.HyperTensionNotes == null ? string.Empty : PatientVisitData.HyperTensionNotes,
                    BpSys = PatientVisitData.BpSys,
                    BpDya = PatientVisitData.BpDya,
                    DefectiveVisonNotes = PatientVisitData.DefectiveVisonNotes == null ? string.Empty : PatientVisitData.DefectiveVisonNotes,
                    DefectiveVisonLeft = PatientVisitData.DefectiveVisonLeft == null ? string.Empty : PatientVisitData.DefectiveVisonLeft,
                    DefectiveVisonRight = PatientVisitData.DefectiveVisonRight == null ? string.Empty : PatientVisitData.DefectiveVisonRight,
                    HeadacheType = PatientVisitData.HeadacheType,
                    HeadacheNotes = PatientVisitData.HeadacheNotes == null ? string.Empty : PatientVisitData.HeadacheNotes,
                    TraumaNotes = PatientVisitData.TraumaNotes == null ? string.Empty : PatientVisitData.TraumaNotes,
                    TraumaLeft = PatientVisitData.TraumaLeft == null ? string.Empty : PatientVisitData.TraumaLeft,
                    TraumaRight = PatientVisitData.TraumaRight == null ? string.Empty : PatientVisitData.TraumaRight,
                    LossVisionNotes = PatientVisitData.LossVisionNotes == null ? string.Empty : PatientVisitData.LossVisionNotes,
                    LossVisionLeft = PatientVisitData.LossVisionLeft == null ? string.Empty : PatientVisitData.LossVisionLeft,
                    LossVisionRight = PatientVisitData.LossVisionRight == null ? string.Empty : PatientVisitData.LossVisionRight,
                    PainNotes = PatientVisitData.PainNotes == null ? string.Empty : PatientVisitData.PainNotes,
                    PainLeft = PatientVisitData.PainLeft == null ? string.Empty : PatientVisitData.PainLeft,
                    PainRight = PatientVisitData.PainRight == null ? string.Empty : PatientVisitData.PainRight,
                    WateringNotes = PatientVisitData.WateringNotes == null ? string.Empty : PatientVisitData.WateringNotes,
                    WateringLeft = PatientVisitData.WateringLeft == null ? string.Empty : PatientVisitData.WateringLeft,
                    WateringRight = PatientVisitData.WateringRight == null ? string.Empty : PatientVisitData.WateringRight,
                    DischargeNotes = PatientVisitData.DischargeNotes == null ? string.Empty : PatientVisitData.DischargeNotes,
                    DischargeLeft = PatientVisitData.DischargeLeft == null ? string.Empty : PatientVisitData.DischargeLeft,
                    DischargeRight = PatientVisitData.DischargeRight == null ? string.Empty : PatientVisitData.DischargeRight,
                    WearingGlasses = PatientVisitData.WearingGlasses,
                    WearingGlassesNotes = PatientVisitData.WearingGlassesNotes == null ? string.Empty : PatientVisitData.WearingGlassesNotes,
                    OtherOcularSurgery = PatientVisitData.OtherOcularSurgery == null ? string.Empty : PatientVisitData.OtherOcularSurgery,
                    OtherOcularSurgeryNotes = PatientVisitData.OtherOcularSurgeryNotes == null ? string.Empty : PatientVisitData.OtherOcularSurgeryNotes,
                    IOPLeft = PatientVisitData.IOPLeft == null ? string.Empty : PatientVisitData.IOPLeft,
                    IOPRight = PatientVisitData.IOPRight == null ? string.Empty : PatientVisitData.IOPRight,
                    IOPNotes = PatientVisitData.IOPNotes == null ? string.Empty : PatientVisitData.IOPNotes,
                    CancerDuration = PatientVisitData.CancerDuration == null ? string.Empty : PatientVisitData.CancerDuration,
                    CancerNotes = PatientVisitData.CancerNotes == null ? string.Empty : PatientVisitData.CancerNotes,
                    Height = PatientVisitData.Height,
                    weight = PatientVisitData.weight,
                    GlassPrescription = PatientVisitData.GlassPrescription
                }, Newtonsoft.Json.Formatting.Indented);

                stream.Write(json);
            }
        }

        /// <summary>   Gets a value indicating whether this instance has write permission on Directory. </summary>

        private static bool HasWritePermissionOnDir(string path)
        {
            try
            {
                // A missing folder counts as not writable.
                if (!Directory.Exists(path))
                {
                    return false;
                }

                var writeAllow = false;
                // A random file name keeps the probe from colliding with files already in the
                // folder.
                var tempPath = System.IO.Path.Combine(path, System.IO.Path.GetRandomFileName());
                using (System.IO.File.Create(tempPath, 1))
                {
                    writeAllow = true;
                }

                // A failed delete only logs a warning; the folder still counts as writable because
                // the create succeeded.
                try
                {
                    System.IO.File.Delete(tempPath);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Dummy file delete failed", ex);
                }

                return writeAllow;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError("HasWritePermissionOnDir access error", ex);
                return false;
            }
        }

        /// <summary>   Goes live. </summary>

        private void GoLive()
        {
            // For the two product codes tested here imaging needs a connected device, known device
            // data and a health confirmation; other products need only a connection.
            if (ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "NHDFA")
            {
                if (ApplicationData.IsDeviceConnected)
                {
                    if (ApplicationData.CurrentDeviceData != null)
                    {
                        // The number returned by ConfirmDeviceHealth picks the outcome: 0 goes to
                        // product selection with a support message, 1 opens imaging, 2 stays on
                        // this screen.
                        switch (this.ConfirmDeviceHealth())
                        {
                            case 0:
                                PageTurner.ChangePage(Pages.ProductSelectionPage, this.Data);

                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("CONTACT_DORVETEC_HEALTH_SUPPORT"), string.Empty);
                                break;
                            case 1:
                                PageTurner.ChangePage(Pages.ImagingPage, this.Data);
                                break;
                            case 2:
                                break;
                        }
                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IFU_RECONNECT_DEVICE"), string.Empty);
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IFU_RECONNECT_DEVICE"), string.Empty);
                }
            }
            else
            {
                if (ApplicationData.IsDeviceConnected)
                {
                    PageTurner.ChangePage(Pages.ImagingPage, this.Data);
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DEVICE_NOT_CONNECTED"), string.Empty);
                }
            }
        }

        /// <summary>   Confirm device health. </summary>

        private int ConfirmDeviceHealth()
        {
            int result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("VERIFY_PROBE_CONDITION"), Localizer.GetText("ABORT"), Localizer.GetText("PROCEED"));

            // Any answer other than closing the dialog records a health entry: OkOrYes is stored
            // as "Bad" with fall status true, any other non-closed answer as "Good".
            if (result != (int)CustomDialogResult.Closed)
            {
                var device = (DeviceModel)ApplicationData.CurrentDeviceData;
                var dvcHealth = new DeviceHealthModel()
                {
                    ProbeNumber = device.DeviceNumber.Replace("\0", ""),
                    ProbeStatus = result == (int)CustomDialogResult.OkOrYes ? "Bad" : "Good",
                    Fallstatus = (result == (int)CustomDialogResult.OkOrYes) ? true : false,
                    DateTime = DateTime.Now
                };

                // A device ID of 0 means the device is not stored yet, so it is added first and
                // the new ID is kept on the device object.
                if (device.DeviceID == 0)
                {
                    device.DeviceID = this.imageRepo.AddOrUpdateDeviceDetails(device);
                }

                this.imageRepo.UpdateDeviceHealth(device.DeviceID, dvcHealth);
            }

            return result;
        }

        /// <summary>   Goes review. </summary>

        private void GoReview()
        {
            PageTurner.ChangePage(Pages.ImageGalleryPage, this.Data);
        }

        /// <summary>   Sets the landing page. </summary>

        private void SetLandingPage()
        {
            // Patients coming from an imported worklist get a visit created before the visit list
            // is read, so that visit appears in the history.
            if (patient.FromImportWorklist)
            {
                this.UpdatePatientHistory("newvisit");
            }

            // Sorted newest first, so index 0 is the most recent visit throughout this class.
            this.PatientVisits = this.visitRepo.GetPatientVisitsByPatientID(this.patient.PatientID).OrderByDescending(v => v.VisitDate).ToList();
            string page;
            if (this.PatientVisits.Count > 0)
            {
                // Image count comes from the newest visit only, while the report count covers
                // every visit.
                this.PatientImagesCount = this.PatientVisits[0].NoOfImages;
                this.PatientReportsCount = this.GetTotalReportCount(this.PatientVisits);

                StudyVisitModel RecentVisitRecord = this.PatientVisits.FirstOrDefault();

                if (this.isRemoteSharing == true)
                {
                    //EyeNetSmartLaunch- Redirect to Past visit screen
                    // removes the dependency on the check of same date visit when doing smart lounch
                    page = PAST_VISIT;
                }
                else if (patient.IsEditPatient)
                {
                    page = EDITCURRENTVISIT;
                    // IsEditPatient is reset here so the edit landing happens only once.
                    patient.IsEditPatient = false;
                }
                else
                {
                    // A newest visit dated today opens visit history; an older one opens the
                    // new-visit form.
                    page = RecentVisitRecord.VisitDate.Date == DateTime.Today ? PAST_VISIT : NEW_VISIT;
                }
                this.VisitHistoryBtn = true;
            }
            else
            {
                // Without visits there is no history, so the history button is hidden and counts
                // are zero.
                if (this.isRemoteSharing)
                {
                    page = BASIC_INFO;
                }
                else
                {
                    page = NEW_VISIT;
                }

                this.PatientImagesCount = 0;
                this.PatientReportsCount = 0;
                this.VisitHistoryBtn = false;
            }
            this.SetDataForLandingPage(page);
        }

        /// <summary>   Gets the total report count. </summary>

        private int GetTotalReportCount(List<StudyVisitModel> patientVisits)
        {
            // Counts visits that have at least one PDF in their Report folder; visits with 3, 0
            // and 1 PDFs give 2. A missing location or folder adds nothing.
            var result = 0;
            if (patientVisits.Any() == true)
            {
                foreach (StudyVisitModel visit in patientVisits)
                {
                    if (visit.VisitLocation != null)
                    {
                        var reportDir = visit.VisitLocation + @"\Report";
                        if (Directory.Exists(reportDir))
                        {
                            var reportcount =
                                Directory.GetFiles(reportDir, "*.pdf", SearchOption.TopDirectoryOnly).Length;
                            if (reportcount >= 1)
                            {
                                reportcount = 1;
                            }
                            else if (reportcount == 0)
                            {
                                reportcount = 0;
                            }

                            result += reportcount;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>   Loads past visit screen. </summary>

        private void loadPastVisitScreen()
        {
            // Reloads details for the selected visit and then its tab1 data; in edit-current-visit
            // mode the tab1 sub-page is rebound too, so it shows the new PatientHistory.
            this.GetInformationForVisit(this.SelectedVisit.VisitID);
            this.PastVistTabsSelection("tab1");
            if (this.IsEditCurrentVisit == true)
                this.MedicalInfoClick("tab1");
        }

        /// <summary>   Gets a Information for visit. </summary>

        private void GetInformationForVisit(int VisitID)
        {
            // IDs of 0 or below are ignored, leaving the current PatientHistory in place.
            if (VisitID > 0)
            {
                int PatientID = this.patient.PatientID;
                if (PatientHistory != null)
                {
                    PatientHistory.VisitID = VisitID;
                    // The repository result replaces the whole PatientHistory; the VisitID written
                    // on the old object only carries the ID into the call.
                    PatientHistory = this.visitRepo.GetVisitInfo(PatientHistory.VisitID, PatientID);
                }
            }
        }

        /// <summary>   Sets the data for landing page. </summary>

        public void SetDataForLandingPage(string currentPage)
        {
            try
            {
                // Every branch decides its own final CurrentSetting and edit flags, and
                // IsEditCurrentVisit is cleared here so only the EDITCURRENTVISIT branch turns it
                // back on.
                this.CurrentSetting = currentPage;
                this.IsEditCurrentVisit = false;
                if (currentPage == PAST_VISIT)
                {
                    this.Visibility = Visibility.Visible;
                    this.CurrentSetting = currentPage;

                    this.Visibility = Visibility.Visible;
                    StudyVisitModel RecentVisitRecord = this.PatientVisits.FirstOrDefault();
                    // IsActive is set before SelectedVisit is assigned so the setter's live-mode
                    // decision sees it.
                    if (RecentVisitRecord != null && RecentVisitRecord.VisitDate.Date == DateTime.Today)
                    {
                        RecentVisitRecord.IsActive = true;
                    }
                    this.SelectedVisit = RecentVisitRecord;
                    if (RecentVisitRecord != null) /* if visit exist*/
                    {
                        // History is loaded before MedicalInfoClick and PastVistTabsSelection,
                        // because both read PatientHistory, the latter for its VisitID.
                        this.GetInformationForVisit(RecentVisitRecord.VisitID);
                    }

                    this.savenewvisit = false;
                    this.MedicalInfoClick("tab1");
                    this.PastVistTabsSelection("tab1");
                    // Opening history ends any edit: all edit flags and InTransaction are cleared.
                    this.BasicInfoEdit = false;
                    this.VisitInfoEdit = false;
                    this.InTransaction = false;
                }
                else if (currentPage == NEW_VISIT)
                {
                    // An unsaved patient-info edit is resolved first: OkOrYes saves it through
                    // EndEdit, a result of 1 reverts it through CancelEdit, and the flags are
                    // cleared either way.
                    if (this.BasicInfoEdit && this.InTransaction)
                    {
                        var result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("UNSAVED_DATA"), Localizer.GetText("SAVE_CONTINUE"), Localizer.GetText("DONT_SAVE"));
                        if (result == (int)CustomDialogResult.OkOrYes)
                        {
                            this.EndEdit();
                        }
                        else if (result == 1)
                        {
                            this.CancelEdit();
                        }
                        this.InTransaction = false;
                        this.BasicInfoEdit = false;
                    }
                    this.CurrentSetting = currentPage;
                    // From here on a visit-info edit is open, so EndEdit saves visit data and a
                    // Data assignment does not re-choose the landing page.
                    this.VisitInfoEdit = true;
                    this.InTransaction = true;
                    if (this.PatientVisits.Count > 0)
                    {
                        // When the newest visit is from today the user chooses between reusing it
                        // and creating another one.
                        DateTime firstVisit = this.PatientVisits[0].VisitDate;
                        if (firstVisit.Date == DateTime.Today)
                        {
                            int response = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DIALOG_SAMEDAYVISIT"), Localizer.GetText("USE_EXISTING"), Localizer.GetText("CREATE_NEW"));
                            // For one player type a choice to create a new visit is overridden
                            // while the patient has an active timer, and response is forced to 0
                            // after the alert.
                            if (ImageBuffers.PlayerType == Products.CALLISTO_EYE
                                && response == (int)CustomDialogResult.NoOrCancel
                                && this.activeTimer.CheckForActiveTimerStatusForPatient(this.patient.PatientID))
                            {
                                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ALERT"),
                                                                 "Can't create a new visit, when the patient has an active timer running!");

                                response = 0;
                            }
                            if (response == (int)CustomDialogResult.OkOrYes)
                            {
                                // Reusing only works when the selected visit is active; otherwise
                                // the user is sent back to visit history.
                                if (this.SelectedVisit.IsActive == false)
                                {
                                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("VISITS"), Localizer.GetText("NOT_THE_LATEST_VISIT"));
                                    this.CurrentSetting = PAST_VISIT;
                                    this.IsNewVisit = false;
                                }
                                else
                                {
                                    // Empty prescription objects are created so the refraction
                                    // screen and Jsonify in UpdatePatientHistory have something to
                                    // work with.
                                    if (this.PatientHistory.OcularHistory.Power == null)
                                    {
                                        this.PatientHistory.OcularHistory.Power = new GlassPrescription { OS = new Power(), OD = new Power() };
                                    }
                                    if (this.PatientHistory.OcularHistory.RefractionReadings == null)
                                    {
                                        this.PatientHistory.OcularHistory.RefractionReadings = new GlassPrescription { OS = new Power(), OD = new Power() };
                                    }

                                    this.MedicalInfoClick("tab1");
                                    this.IsNewVisit = false;
                                }

                                // Returning keeps the loaded PatientHistory instead of resetting
                                // it to blank below.
                                return;
                            }
                            else if (response == (int)CustomDialogResult.Closed)
                            {
                                this.CurrentSetting = PAST_VISIT;
                                this.IsNewVisit = false;
                                return;
                            }
                            else
                            {
                                // Single requires exactly one visit marked Active in the list;
                                // with none or several it throws and the catch below logs it.
                                StudyVisitModel currentVisit = this.PatientVisits.Single(x => x.Active == true);
                                this.visitRepo.UpdateVisitStatus(currentVisit.VisitID, false);
                                // Every visit still marked Active is set inactive in the store
                                // before the new visit's form is shown.
                                this.PatientVisits.ForEach(x => { if (x.Active == true) { this.visitRepo.UpdateVisitStatus(x.VisitID, false); } });
                                this.MedicalInfoClick("tab1");
                                this.IsNewVisit = true;
                                if (ImageBuffers.PlayerType == Products.ANATOMY_TC)
                                {
                                    // For one player type the applied preset is switched when a
                                    // new visit is started.
                                    ApplicationData.AppliedCustomPreSet = Util.CustomPreSet.POST_MYDRIATIC;
                                }
                            }
                        }
                    }

                    this.Visibility = Visibility.Hidden;
                    this.IsNewVisit = true;
                    // A blank history with empty sub-models is bound to the form; its VisitID is
                    // assigned only when the visit is saved.
                    this.PatientHistory = new PatientVisitDetails
                    {
                        Symptoms = new SymptomsModel(),
                        SystemicIllness = new SystemicIllnessModel(),
                        OcularHistory = new OcularHistoryModel(),
                    };

                    this.MedicalInfoClick("tab1");
                    this.PastVistTabsSelection("tab1");
                }
                else if (currentPage == BASIC_INFO)
                {
                    // Mirror of the new-visit branch: an open visit-info edit is saved or dropped
                    // before patient info is shown.
                    if (this.VisitInfoEdit && this.InTransaction)
                    {
                        var result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("UNSAVED_DATA"), Localizer.GetText("SAVE_CONTINUE"), Localizer.GetText("DONT_SAVE"));
                        if (result == (int)CustomDialogResult.OkOrYes)
                        {
                            this.EndEdit();
                        }
                        else if (result == 1)
                        {
                            this.CancelEdit();
                        }
                        this.InTransaction = false;
                        this.VisitInfoEdit = false;
                    }
                    // Sets which patient fields are focusable and visible for the current player
                    // type.
                    this.ModificationsForNeoHD();
                    this.CurrentSetting = currentPage;
                    this.Visibility = Visibility.Hidden;
                }
                else if (currentPage == EDITCURRENTVISIT)
                {
                    // Marks the newest visit active, loads it and selects it, then opens the
                    // new-visit section with IsNewVisit false so saves update this visit.
                    StudyVisitModel RecentVisitRecord = this.PatientVisits.FirstOrDefault();
                    if (RecentVisitRecord != null)
                    {
                        RecentVisitRecord.IsActive = true;
                        this.GetInformationForVisit(RecentVisitRecord.VisitID);
                        this.SelectedVisit = RecentVisitRecord;
                    }

                    this.Visibility = Visibility.Hidden;
                    this.IsNewVisit = false;
                    this.IsEditCurrentVisit = true;
                    this.MedicalInfoClick("tab1");
                    this.PastVistTabsSelection("tab1");
                    this.CurrentSetting = NEW_VISIT;

                }
            }
            catch (Exception ex)
            {
                // Errors from any branch are logged and the page is left as far as it got.
                Logger.LogError("Error in Select settings", ex);
            }
        }

        /// <summary>   Sets the age. </summary>

        private void UpdateAge()
        {
            // Whole years between birth and now: someone born in month 9 with today in month 3 ten
            // years later gets 10 - 1 = 9.
            DateTime currentdate = DateTime.Now;
            if (this.patient.DateOfBirth != null)
            {
                this.ageChecker = currentdate.Year - ((DateTime)this.patient.DateOfBirth).Year;
                if (currentdate.Month < ((DateTime)this.patient.DateOfBirth).Month ||
                    (currentdate.Month == ((DateTime)this.patient.DateOfBirth).Month &&
                     currentdate.Day < ((DateTime)this.patient.DateOfBirth).Day))
                {
                    this.ageChecker--;
                }

                // For one player type the age makes a years-to-weeks-to-years round trip;
                // otherwise CalculateAge recomputes it and may switch to weeks.
                if(Util.ImageBuffers.PlayerType == Products.CALLISTO_EYE)
                {
                    patient.Age = Conversions.ConvertWeeksToYears(Conversions.ConvertYearsToWeeks(this.ageChecker));
                }
                else
                {
                    patient.Age = CalculateAge();
                }
                
                // PMA depends on the date of birth, so it is recomputed after every age update.
                this.CalculatePMA();
                OnPropertyChanged("Data");
            }
        }

        /// <summary>   Sets the dob. </summary>

        private void UpdateDOB()
        {
            // Only a set date of birth is cleared, and only then is Data refreshed.
            var dob = this.patient.DateOfBirth;
            if (dob != null)
            {
                this.patient.DateOfBirth = null;
                this.OnPropertyChanged("Data");
            }
        }

        /// <summary>   Calculates the pma. </summary>

        private void CalculatePMA()
        {
            // Without a date of birth the user is told to enter one; without POG the PMA stays
            // unchanged without a message.
            if (this.patient.DateOfBirth == null)
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("ENTER_DOB"), "");
                return;
            }

            if (string.IsNullOrEmpty(this.patient.POG) == true)
            {
                return;
            }

            this.PMA = Conversions.PmaCalculation(this.patient.DateOfBirth, this.patient.POG);
        }

        /// <summary>   Medical information click. </summary>

        private void MedicalInfoClick(string tabval)
        {
            // Each tab loads its sub-page and hands it the current PatientHistory, so whenever
            // PatientHistory is replaced this must run again to rebind. An unknown key such as
            // "tab3" only changes CurrentTab.
            switch (tabval)
            {
                case "tab1":
                    this.PatInfo = false;
                    this.MedicalInfo = true;
                    this.RefractionInfo = true;
                    this.CurrentSubPage = PageTurner.GetPage(Pages.PatInfoScreen);
                    this.CurrentSubPage.Data = this.PatientHistory;
                    break;
                case "tab2":
                    this.PatInfo = true;
                    this.MedicalInfo = false;
                    this.RefractionInfo = true;
                    this.CurrentSubPage = PageTurner.GetPage(Pages.PastHistoryScreen);
                    this.CurrentSubPage.Data = this.PatientHistory;
                    break;
                case "tab4":
                    this.PatInfo = true;
                    this.MedicalInfo = true;
                    this.RefractionInfo = false;
                    this.CurrentSubPage = PageTurner.GetPage(Pages.RefractionScreen);
                    this.CurrentSubPage.Data = this.PatientHistory;
                    break;
            }

            this.CurrentTab = tabval;
        }

        /// <summary>   Past vist tabs selection. </summary>

        private void PastVistTabsSelection(string obj)
        {
            switch (obj)
            {
                case "tab1":
                    this.PastVisitTabVisibilityTab1 = false;
                    this.PastVisitTabVisibilityTab2 = true;
                    this.PastVisitTabVisibilityTab3 = true;
                    this.PastVisitTabVisibilityTab4 = true;
                    // Non-deleted images of the current history's visit, newest ImageId first;
                    // thumbnails are rebuilt from this list in the same order.
                    this.ImagesCaptured = new ObservableCollection<ImageDetails>(
                   this.imageRepo.GetImageDetails(this.PatientHistory.VisitID)
                       .Where(x => !x.IsDeleted)
                       .OrderByDescending(x => x.ImageId));
                    this.LoadThumbnails();
                    PatientVisitDetails reportInfo = this.visitRepo.GetVisitReportInfoByVisitID(this.PatientHistory.VisitID);
                    // With report info the newest report file is looked up and the info is
                    // appended to PatientVisit; without it the list is emptied. A null
                    // PatientVisit makes both calls do nothing.
                    if (reportInfo != null)
                    {
                        this.ReportFile.Clear();
                        this.ReportListData = new List<ReportListModel>();
                        this.GetReportList(reportInfo.ReportName);
                        this.PatientVisit?.Add(reportInfo);
                    }
                    else
                    {
                        this.PatientVisit?.Clear();
                    }

                    // Add and Clear do not go through the setter, so the change is announced here.
                    this.OnPropertyChanged("PatientVisit");
                    break;
                case "tab2":
                    this.PastVisitTabVisibilityTab1 = true;
                    this.PastVisitTabVisibilityTab2 = false;
                    this.PastVisitTabVisibilityTab3 = true;
                    this.PastVisitTabVisibilityTab4 = true;

                    break;
                case "tab3":
                    this.PastVisitTabVisibilityTab1 = true;
                    this.PastVisitTabVisibilityTab2 = true;
                    this.PastVisitTabVisibilityTab3 = false;
                    this.PastVisitTabVisibilityTab4 = true;

                    break;
                case "tab4":
                    this.PastVisitTabVisibilityTab1 = true;
                    this.PastVisitTabVisibilityTab2 = true;
                    this.PastVisitTabVisibilityTab3 = true;
                    this.PastVisitTabVisibilityTab4 = false;

                    break;
            }

            this.CurrentTab = obj;
        }

        /// <summary>   Gets or sets the captured images. </summary>

        public IList<Thumbnail> CapturedImages { get; set; }

        /// <summary>   Loads the thumbnails. </summary>

        private void LoadThumbnails()
        {
            // Thumbnail Ids are the image IDs that ThumbnailSelected later writes to the patient;
            // a null FilePath falls back to the video URL for the thumbnail path.
            this.CapturedImages.Clear();
            for (int index = 0; index < this.ImagesCaptured.Count; index++)
            {
                this.CapturedImages.Insert(index, new Thumbnail
                {
                    Id = this.ImagesCaptured[index].ImageId,
                    ThumbnailFilepath = ImagesCaptured[index].FilePath == null ? ImageUtil.GetThumbnailPath(this.ImagesCaptured[index].VideoURL)
                    : ImageUtil.GetThumbnailPath(this.ImagesCaptured[index].FilePath)

                });
            }
        }

        /// <summary>   Navigates the user. </summary>

        private void NavigateUser(string screen)
        {
            try
            {
                switch (screen)
                {
                    // Save creates a visit when IsNewVisit is true and otherwise updates the
                    // current one.
                    case "newvisit":

                        if (this.IsNewVisit)
                        {
                            this.SaveVisit(screen);
                        }
                        else
                        {
                            //Save Existing Visit
                            this.SaveVisit("SaveExistingVisit");
                        }

                        break;

                    // Capture shows the busy state while saving and going live; editing the
                    // current visit or reusing a visit saves into that visit, otherwise a new one
                    // is created.
                    case "Capture":
                        //Save New Visit
                        IsBusy = true;
                        if (this.IsEditCurrentVisit)
                        {
                            this.SaveVisit("CaptureExistingVisit");
                        }
                        else if (!this.IsNewVisit)
                        {
                            this.SaveVisit("CaptureExistingVisit");
                            IsBusy = false;
                        }
                        else
                        {
                            this.SaveVisit(screen);
                            IsBusy = false;
                        }
                        break;

                    case "SaveExistingVisit":
                        this.SaveVisit(screen);
                        break;

                    // "ExistingVisit" matches no case in SaveVisit, so its default branch opens
                    // imaging without saving.
                    case "ExistVisitCapture":
                        this.SaveVisit("ExistingVisit");

                        break;

                    // "Refraction" also reaches SaveVisit's default branch and opens imaging
                    // without saving.
                    case "Refraction":
                        this.SaveVisit(screen);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while creating a visit", ex);
            }
        }

        /// <summary>   Saves a visit. </summary>

        private void SaveVisit(string Mode)
        {
            try
            {
                // Reset on every call and set true only after a new visit has been stored.
                this.savenewvisit = false;
                switch (Mode)
                {
                    case "newvisit":
                        // After a new visit is stored the visit list is re-read newest first, so
                        // the history landing below selects the visit just created.
                        if (this.UpdatePatientHistory(Mode))
                        {
                            this.VisitHistoryBtn = true;
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("REGISTRATION"), Localizer.GetText("VISIT_ADDED"), string.Empty);
                            this.savenewvisit = true;

                            try
                            {
                                this._patientVisits = this.patientRepo.GetPatientVisitsByPatientID(this.patient.PatientID)
                              .OrderByDescending(v => v.VisitDate)
                              .ToList();
                                this.OnPropertyChanged("PatientVisits");
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("Error reading patient visits?", ex);
                            }

                            this.SetDataForLandingPage(PAST_VISIT);
                        }

                        break;

                    // Both capture modes save first; "Capture" creates a visit and
                    // "CaptureExistingVisit" updates the current one before imaging opens.
                    case "CaptureExistingVisit":
                    case "Capture":

                        if (this.UpdatePatientHistory(Mode))
                        {
                            // The edit is closed before imaging opens so a later Data assignment
                            // chooses the landing page normally.
                            this.InTransaction = false;
                            // Display the pateint details on the NavBar, to see when navigated.
                            CreateActivePatient((PatientDetails)this.Data, true);
                            this.GoLive();
                        }

                        break;
                    case "SaveExistingVisit":
                        if (this.UpdatePatientHistory(Mode))
                        {
                            // The navigation bar patient is set to this patient before returning
                            // to visit history.
                            PageTurner.ActivePatients = this.Data;
                            this.VisitHistoryBtn = true;
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("REGISTRATION"), Localizer.GetText("VISIT_UPDATED"), "Icons/Transparent/register.png");
                            this.SetDataForLandingPage(PAST_VISIT);
                        }

                        break;
                    // Any other mode opens imaging for this patient without saving visit data.
                    default:
                        PageTurner.ActivePatients = this.Data;
                        this.GoLive();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in Saving Visit..", ex);
            }
        }

        /// <summary>   Creates an active patient. </summary>

        private void CreateActivePatient(PatientDetails data, bool getImages = false)
        {
            // A lightweight copy with Active false; when both names are empty the first name is
            // replaced by the localized placeholder.
            var activePatient = new PatientDetails();
            activePatient.MRN = data.MRN;
            activePatient.PatientID = data.PatientID;
            activePatient.LatestVisitId = data.LatestVisitId;
            activePatient.FirstName = data.FirstName;
            activePatient.LastName = data.LastName;
            activePatient.LatestVisit = data.LatestVisit;
            activePatient.LatestVisitPath = data.LatestVisitPath;
            activePatient.Email = data.Email;
            activePatient.Active = false;
            if (string.IsNullOrEmpty(data.FirstName) && string.IsNullOrEmpty(data.LastName))
                activePatient.FirstName = Localizer.GetText("NAME_NOT_ENTERED");
            PageTurner.ActivePatients = activePatient;
        }

        /// <summary>   Updates the patient history. </summary>

        private bool UpdatePatientHistory(string Mode)
        {
            try
            {
                // Only "newvisit" and "Capture" create a visit row; every other mode just saves
                // history for the visit ID already on PatientHistory.
                if (Mode == "newvisit" || Mode == "Capture")
                {
                    // A patient ID of 0 means unsaved: an existing match is looked up first and
                    // only then is the patient added, with a new GUID as MrnLocalId when none is
                    // set; a failed add returns false.
                    if (this.patient.PatientID == 0)
                    {
                        this.patient.PatientID = this.patientRepo.GetPatientExistId(this.patient);
                        if (this.patient.PatientID == 0)
                        {
                            this.patient.MrnLocalId = string.IsNullOrEmpty(this.patient.MrnLocalId) ? System.Guid.NewGuid().ToString() : this.patient.MrnLocalId;
                            PatientDetails added = this.patientRepo.Add(this.patient);
                            if (added == null)
                            {
                                return false;
                            }
                            // The stored patient returned by Add replaces the in-memory one, so it
                            // carries the new ID.
                            this.patient = added;
                        }
                    }

                    // The new visit gets a fresh path and the current time, and its ID is kept on
                    // both the history and the patient so export and imaging target it.
                    this.patient.LatestVisitPath = ImageUtil.CreateVisitPath();
                    this.patient.LatestVisit = DateTime.Now;
                    this.PatientHistory.VisitID = this.patientRepo.AddVisit(this.patient);
                    this.patient.LatestVisitId = this.PatientHistory.VisitID;
                    this.PatientHistory.VisitLocation = this.patient.LatestVisitPath;
                    // Worklist details are written once and the flag cleared so SetLandingPage
                    // does not create another visit for the same import.
                    if (this.patient.FromImportWorklist)
                    {
                        this.patientRepo.AddWorklistDetails(this.patient);
                        this.patient.FromImportWorklist = false;
                    }
                }

                // Power and RefractionReadings are turned into JSON strings before saving, so
                // OcularHistory must be non-null here.
                this.PatientHistory.OcularHistory.PowerJson = Conversions.Jsonify(this.PatientHistory.OcularHistory.Power);
                this.PatientHistory.OcularHistory.RefractionReadingsJson = Conversions.Jsonify(this.PatientHistory.OcularHistory.RefractionReadings);
                // A repository result of 0 is treated as success; any other value makes the save
                // report failure.
                if (this.visitRepo.AddPatientHistory(this.patient.PatientID, this.PatientHistory) == 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error updating patient history for visit", ex);
                return false;
            }
        }

        /// <summary>   Changes the mode. </summary>

        private void ChangeMode()
        {
            // One button toggles: in view mode it opens an edit, otherwise it saves.
            if (this.ViewMode)
            {
                this.BeginEdit();
            }
            else
            {
                this.EndEdit();
            }
        }

        /// <summary>   Begins an edit. </summary>

        public override void BeginEdit()
        {
            // Only one edit at a time: while the new-visit form holds InTransaction true, pressing
            // Edit does nothing. The clone is what CancelEdit restores.
            if (!this.InTransaction)
            {
                this.backup = this.patient.Clone();
                this.InTransaction = true;
                this.BasicInfoEdit = true;
                this.ViewMode = false;
                this.ButtonName = Localizer.GetText("UPDATE");
                this.DisplayEditMode = false;
                this.DisplayViewMode = true;
            }
        }

        /// <summary>   Ends an edit. </summary>

        public override void EndEdit()
        {
            // An open visit-info edit takes precedence: it saves the history as a new or existing
            // visit and closes the edit.
            if (this.VisitInfoEdit == true && this.InTransaction == true)
            {
                if (this.IsNewVisit == true)
                {
                    this.UpdatePatientHistory("newvisit");
                }
                else
                {
                    this.UpdatePatientHistory("SaveExistingVisit");
                }
                this.VisitInfoEdit = false;
                this.InTransaction = false;
            }
            else if (this.InTransaction)
            {
                // Patient-info edits are written only if the phone check passes; otherwise the
                // edit stays open.
                if (this.save() == true)
                {
                    this.backup = null;
                    
                    // For one player type the stored age is converted from years to weeks before
                    // saving.
                    if (Util.ImageBuffers.PlayerType == Products.CALLISTO_EYE)
                    {
                        patient.Age = Conversions.ConvertYearsToWeeks(patient.Age);
                    }

                    if(patient.AgeType != null)
                    {
                        // An age held in weeks is saved converted to years, and a negative result
                        // is stored as 0.
                        if(patient.AgeType == AgeType.AgeInWeeks.ToString())
                        {
                            int? age = Conversions.ConvertWeeksToYears(patient.Age);
                            this.patient.Age = age < 0 ? 0 : age;
                        }
                    }

                    this.patientRepo.Update(this.patient);
                    this.OnPropertyChanged("PatientInfo");
                    this.ViewMode = true;
                    this.ButtonName = Localizer.GetText("EDIT");
                    this.DisplayEditMode = true;
                    this.DisplayViewMode = false;
                    this.InTransaction = false;
                    // When the navigation bar shows this patient as active and the MRN matches,
                    // its name is refreshed; PageTurner.ActivePatients must hold a PatientDetails
                    // for these casts.
                    if (((PatientDetails)PageTurner.ActivePatients).Active)
                    {
                        if (((PatientDetails)PageTurner.ActivePatients).MRN == this.patient.MRN)
                        {
                            string name = (((PatientDetails)this.Data).FirstName + " " + ((PatientDetails)this.Data).LastName);
                            ActiveCurrentPatient.FirstName = ((PatientDetails)Data).FirstName;
                            ActiveCurrentPatient.LastName = ((PatientDetails)Data).LastName;
                            ActiveCurrentPatient.Name = string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name) ? Localizer.GetText("NAME_NOT_ENTERED") : name;
                            PageTurner.ActivePatients = (PatientDetails)this.Data;
                        }
                    }
                }
            }
        }

        /// <summary>   Saves this instance. </summary>

        private bool save()
        {
            // An empty phone passes; "12345" fails the length check, "......" and "ab-cdef" fail
            // the content check, and "555-0100" passes.
            if (!string.IsNullOrEmpty(this.patient.Phone))
            {
                if (this.patient.Phone.Length < 6)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PHONE_VALIDATION"), "");
                    return false;
                }

                if (this.IsAllPeriodChrs(this.patient.Phone) || !this.patient.Phone.Any(char.IsDigit))
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PHONE_INVALID"), "");
                    return false;
                }

                return true;
            }
            return true;
        }

        /// <summary>   Determines whether all period chrs in the specified string. </summary>

        public bool IsAllPeriodChrs(string s)
        {
            // An empty string returns true because the loop never runs; save only calls this with
            // a non-empty phone.
            foreach (var c in s)
            {
                if (c != '.') return false;
            }

            return true;
        }

        /// <summary>   Closes the edit mode. </summary>

        private void CloseEditMode()
        {
            // Only an OkOrYes answer discards the edit; any other answer keeps it open.
            var result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("DONT_SAVES"), "Yes", "No");
            if (result == (int)CustomDialogResult.OkOrYes)
            {
                this.CancelEdit();
            }
        }

        /// <summary>   Cancels the edit. </summary>

        public override void CancelEdit()
        {
            // For a visit-info edit only the flags are cleared, and the entered values stay in
            // PatientHistory.
            if (this.InTransaction && this.VisitInfoEdit == true)
            {
                this.InTransaction = false;
                this.VisitInfoEdit = false;
            }
            else if (this.InTransaction)
            {
                // For a patient edit the backup replaces the patient; Data is assigned while
                // InTransaction is still true, so the landing page is not chosen again, and the
                // transaction is closed last.
                this.patient = this.backup;
                this.Data = this.backup;
                this.ViewMode = true;
                this.ButtonName = Localizer.GetText("EDIT");
                this.DisplayEditMode = true;
                this.DisplayViewMode = false;
                this.InTransaction = false;
            }
        }

        /// <summary>   Validates the fields. </summary>

        private bool ValidateFields()
        {
            // Checks a non-empty phone with InputValidator and shows a fixed English alert when it
            // fails; an empty phone passes.
            if (!string.IsNullOrEmpty(this.patient.Phone))
            {
                if (!InputValidator.ValidatePhoneNumber(this.patient.Phone))
                {
                    DesktopAlertHelper.ShowDesktopAlert("Alert", "Phone number seems to be Invalid", "");
                    return false;
                }
            }

            return true;
        }

        /// <summary>   Modifications for neo device. </summary>

        private void ModificationsForNeoHD()
        {
            // For one player type the patient fields are not focusable and the extra detail fields
            // are shown; for any other type the reverse.
            if (ImageBuffers.PlayerType == Products.CALLISTO_EYE)
            {
                this.Focusable = false;
                this.NhdDetailsFieldsVisiblity = true;
            }
            else
            {
                this.Focusable = true;
                this.NhdDetailsFieldsVisiblity = false;
            }
        }
    }
}
