/*
 * Lists patients page by page, switching between the full list and a keyword search, and offers
 * commands that open registration, import, export and patient details. The CurrentPage and
 * SearchKey setters drive all reloading: setting either fetches a fresh Patients list from the
 * patient repository, and search mode applies whenever the key has at least three characters.
 * PatientSelectedList is filled by the icon-click command and consumed by the delete command. That
 * command stops running visit timers, removes records from the database and visit folders from
 * disk, then refreshes the list and page count in the current mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.AdditionalFeatures;
using System.IO;
using System.Linq;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class PatientListing : BaseViewModel
    {
        private IPatientRepository repo;
        private Dorvetec.Trinethra.AdditionalFeatures.ActiveTimer activeTimer;
        private Trinethra.Data.PatientDetails selectedPatient;
        private IList<PatientDetails> patients;
        /// <summary>
        /// Page size for the full list and for CountAllPages; search results are fetched ten per
        /// page instead.
        /// </summary>
        private int patientPerPage = 15;
        /// <summary>
        /// Patient IDs toggled by IconClick; each ID appears at most once, and the Delete command
        /// removes every patient in the list.
        /// </summary>
        public List<int> PatientSelectedList = new List<int>();
        public RelayCommand Export { get; private set; }
        public RelayCommand Import { get; private set; }
        public RelayCommand ImportWorklist { get; private set; }
        public RelayCommand<int> IconClick { get; set; }
        public RelayCommand Delete { get; private set; }
        /// <summary>
        /// Loads the given page through LoadPatients without changing CurrentPage, so the bound
        /// page number and pagination state stay as they were.
        /// </summary>
        public RelayCommand<int> Move;
        public RelayCommand<string> Search { get; private set; }
        public RelayCommand Add { get; private set; }

        public PatientListing()
        {
            initPatientListConstructor();
        }

        private void initPatientListConstructor()
        {
            repo = Resolver.Resolve<IPatientRepository>();
            activeTimer = Dorvetec.Trinethra.AdditionalFeatures.ActiveTimer.GetInstance;
            Patients = new List<PatientDetails>();

            Add = new RelayCommand(GoToRegistration);
            Import = new RelayCommand(GoToImport);
            Export = new RelayCommand(GoToExport);
            Delete = new RelayCommand(DeleteSelectedPatient);
            Move = new RelayCommand<int>(LoadPatients);
            IconClick = new RelayCommand<int>(PatientSelectedIconClick);
            ImportWorklist = new RelayCommand(GoToImportWorklist);
            PatientSelectedList.Clear();
            // The setter already loads page 1 here, and since SearchKey is still null it uses the
            // full list; the page count follows, and with zero patients the pager is hidden and a
            // not-found alert shows.
            CurrentPage = 1;
            CountAllPages(patientPerPage);
            PaginationVisibility(TotalPages);
        }

        public Trinethra.Data.PatientDetails SelectedPatient
        {
            get { return selectedPatient; }
            // A non-null selection opens the details page before the change is notified, so
            // choosing a row navigates at once; assigning null only notifies.
            set
            {
                selectedPatient = value;
                if (SelectedPatient != null)
                {
                    GoToDetails(selectedPatient);
                }
                OnPropertyChanged("SelectedPatient");
            }
        }

        public IList<PatientDetails> Patients
        {
            get { return patients; }
            set
            {
                patients = value;
                OnPropertyChanged("Patients");
            }
        }

        private int currentPage = 1;

        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                // Every assignment reloads, even with an unchanged value. A key of three or more
                // characters selects search mode: "ab" reloads the full list, while "abc" searches
                // that page.
                currentPage = value;
                if (!string.IsNullOrEmpty(this.SearchKey) && this.SearchKey.Length > 2)
                {
                    SearchPatients(this.SearchKey, currentPage);
                }
                else
                {
                    LoadPatients(currentPage);
                }
                OnPropertyChanged("CurrentPage");
            }
        }

        private int totalPages;

        public int TotalPages
        {
            get { return totalPages; }
            set
            {
                totalPages = value;
                OnPropertyChanged("TotalPages");
            }
        }

        private string _searchKey;

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                // Identical values return early, so the list is not reloaded and the page is not
                // reset.
                if (_searchKey == value)
                {
                    return;
                }
                _searchKey = value;
                OnPropertyChanged("SearchKey");
                if (!string.IsNullOrEmpty(this.SearchKey) && this.SearchKey.Length > 2)
                {
                    // Resetting CurrentPage to 1 already runs the search through its setter; the
                    // page total then comes from the search count, and a zero total hides the
                    // pager with an alert.
                    CurrentPage = 1;
                    SearchPatients(this.SearchKey, currentPage);
                    TotalPages = repo.GetSearchPatientListCount(SearchKey);
                    PaginationVisibility(TotalPages);
                    OnPropertyChanged("Patients");
                }
                else
                {
                    // Shorter or cleared keys fall back to the full list at the current page;
                    // pager visibility is not recomputed on this path.
                    LoadPatients(CurrentPage);
                    TotalPages = repo.GetPatientListCount();
                }
            }
        }

        private bool _IsPaginationVisible = true;

        public bool IsPaginationVisible
        {
            get { return _IsPaginationVisible; }
            set
            {
                _IsPaginationVisible = value;
                OnPropertyChanged("IsPaginationVisible");
            }
        }

        /// <summary>
        /// A total of zero hides the pager and shows a localized not-found alert; any other value,
        /// including a negative one, shows it.
        /// </summary>
        private void PaginationVisibility(int TotalPageNumber)
        {
            if (TotalPageNumber == 0)
            {
                IsPaginationVisible = false;
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("PATIENT_RECORD"), Localizer.GetText("RECORD_NOT_FOUND"), string.Empty);
            }
            else
            {
                IsPaginationVisible = true;
            }
        }

        private void PatientSelectedIconClick(int tabval)
        {
            // First click on an ID adds it, a second click on the same ID removes it.
            if (!PatientSelectedList.Contains(tabval))
            {
                PatientSelectedList.Add(tabval);
            }
            else
            {
                PatientSelectedList.Remove(tabval);
            }
        }

        private void GoToExport()
        {
            PageTurner.ChangePage(Pages.ExportStudies, null);
        }

        private void GoToImport()
        {
            PageTurner.ChangePage(Pages.ImportStudies, null);
        }

        private void GoToImportWorklist()
        {
            PageTurner.ChangePage(Pages.WorklistImport, null);
        }

        private void GoToRegistration()
        {
            PageTurner.ChangePage(Pages.Registration, null);
        }

        private void GoToDetails(Trinethra.Data.PatientDetails selectedPatient)
        {
            // Except under the NHD product code, a patient with no stored age but a known date of
            // birth gets the age calculated and saved before the details page opens.
            if (ApplicationData.ProductCode != "NHD")
            {
                if (!selectedPatient.Age.HasValue)
                {
                    if (selectedPatient.DateOfBirth.HasValue)
                    {
                        selectedPatient.Age = Conversions.CalculateAge(selectedPatient.DateOfBirth.Value);
                        repo.Update(selectedPatient);
                    }
                }
            }
            PageTurner.ChangePage(Pages.EMR, selectedPatient);
        }

        private void LoadPatients(int pageIndex)
        {
            try
            {
                // Failures are logged and leave the previous Patients list in place.
                Patients = new List<PatientDetails>(repo.GetAllPatients(pageIndex, patientPerPage));
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading number of Patient in PatientListing ", ex);
            }
        }

        private void SearchPatients(string key, int pageIndex)
        {
            try
            {
                // Search results come ten per page in an ObservableCollection; errors are logged
                // and the old list is kept.
                Patients = new ObservableCollection<PatientDetails>(repo.GetPatientsByKey(key, pageIndex, 10));
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading number of Patient in PatientListing ", ex);
            }
        }

        private void CountAllPages(int itemsPerPage)
        {
            int countQuery = repo.CountAllPatients();
            // Rounds up so a partial last page counts: 31 patients at 15 per page gives 31 / 15 =
            // 2, plus 1 for the remainder, so 3 pages; exactly 30 gives 2.
            TotalPages = countQuery / itemsPerPage;

            if (countQuery % itemsPerPage != 0)
            {
                TotalPages++;
            }
        }

        private void DeleteSelectedPatient()
        {
            if (PatientSelectedList.Count > 0)
            {
                // Nothing happens with an empty selection or when the dialog returns anything
                // other than OkOrYes.
                if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("NOTIFICATION_PATIENTDELETE"), Localizer.GetText("YES"), Localizer.GetText("NO")) == (int)CustomDialogResult.OkOrYes)
                {
                    PageTurner.ClearActivePatient();
                    // For these product codes each selected patient's timed visit is looked up; a
                    // visit ID of 0 means none, and a timer reporting status 1 is stopped before
                    // the records are deleted.
                    if (ApplicationData.ProductCode == "NHD" || ApplicationData.ProductCode == "NHDFA" || ApplicationData.ProductCode == "VPD")
                    {
                        foreach (int patientId in PatientSelectedList)
                        {
                            int activeTimerVistID = repo.GetActiveTimerVisitIdForPatientDeleting(patientId);
                            if (activeTimerVistID != 0 && activeTimer.CheckForActiveTimerStatusForVisit(activeTimerVistID) == 1)
                            {
                                activeTimer.StopTimer(patientId, activeTimerVistID);
                            }
                        }
                    }

                    repo.DeletePatientsfromDataBase(PatientSelectedList);
                    DeletePatientDataFromDisk(PatientSelectedList);
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("PATIENT_RECORD"), Localizer.GetText("RECORDS_DELETED"), string.Empty);
                    PatientSelectedList.Clear();

                    // The refresh follows the current mode: search mode reloads and recounts the
                    // results at the same page, while list mode reloads and then sets CurrentPage
                    // to the page the repository returns, which loads again through the setter.
                    if (!string.IsNullOrEmpty(this.SearchKey) && this.SearchKey.Length > 2)
                    {
                        Patients = new ObservableCollection<PatientDetails>(repo.GetPatientsByKey(SearchKey, CurrentPage, 10));
                        TotalPages = repo.GetSearchPatientListCount(SearchKey);
                        PaginationVisibility(TotalPages);
                    }
                    else
                    {
                        LoadPatients(CurrentPage);
                        CurrentPage = repo.GetCurrentPageCount(CurrentPage);
                        TotalPages = repo.GetPatientListCount();
                    }
                }
            }
        }

        private void DeletePatientDataFromDisk(List<int> patientSelectedList)
        {
            try
            {
                // One try block covers all patients, so an exception on any visit folder stops
                // every remaining visit and patient, and is only logged.
                foreach (int patientId in patientSelectedList)
                {
                    List<StudyVisitModel> studyVisits = new List<StudyVisitModel>();
                    studyVisits = repo.GetPatientVisitsByPatientID(patientId);
                    if (studyVisits != null)
                    {
                        for (int i = 0; i < studyVisits.Count; i++)
                        {
                            string visitLoc = studyVisits[i].VisitLocation;
                            DeleteThumbnailsForVisit(visitLoc);
                            Directory.Delete(visitLoc, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during delete of patient data from disk", ex);
            }
        }

        /// <summary>
        /// Removes files in the visit folder whose names contain "_TN", opening each with read and
        /// write access and closing it before deletion, so a file that cannot be opened throws
        /// before File.Delete. Every exception is swallowed, leaving the remaining thumbnails for
        /// the recursive folder delete that follows.
        /// </summary>
        private void DeleteThumbnailsForVisit(string visitLoc)
        {
            try
            {
                if (!string.IsNullOrEmpty(visitLoc))
                {
                    string[] files = Directory.GetFiles(visitLoc);
                    foreach (string file in files)
                    {
                        if (Path.GetFileName(file).Contains("_TN"))
                        {
                            if (File.Exists(file))
                            {
                                using (FileStream file_stream = new FileStream(file, FileMode.Open, FileAccess.Read | FileAccess.Write))
                                {
                                    file_stream.Close();
                                    file_stream.Dispose();
                                }
                                File.Delete(file);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
