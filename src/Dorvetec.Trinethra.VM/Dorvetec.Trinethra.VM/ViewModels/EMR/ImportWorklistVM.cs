/*
 * Queries a DICOM modality worklist server for scheduled patients and lets the user open one in
 * the registration page. The constructor loads the worklist settings once and builds the remote
 * (scp) and local (me) endpoint descriptors from them, and SelectTool routes the search and clear
 * commands. A search runs on a background task. It first checks the connection with a verify call,
 * then fetches matching datasets using SearchList, converts them into PatientDetails in the shared
 * patients list, and finally publishes a copy through Patients. Choosing SelectedPatient fills in
 * a missing age and navigates, or warns when the study already exists.
 */
using Dicom;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.DICM;
using Dorvetec.Trinethra.DICM.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class ImportWorklist : BaseViewModel
    {
        private ISettingsRepository settingRepo;
        private IPatientRepository patientRepo;
        private DicmServiceClass scp;
        /// <summary>
        /// Only the local AE title is set on this descriptor; it is passed as the calling side in
        /// each DIMSE call.
        /// </summary>
        private DicmServiceClass me;
        private IList<PatientDetails> patients;
        private PatientDetails selectedPatient;
        private string sheduledFor;
        private SearchList searchList;
        private DicomWorklistModel dicomWorklistSettings;

        public List<string> ScheduledForList { get; set; }

        public IList<PatientDetails> Patients
        {
            get
            {
                return patients;
            }
            set
            {
                patients = value;
                OnPropertyChanged("Patients");
            }
        }

        public PatientDetails SelectedPatient
        {
            get
            {
                return selectedPatient;
            }
            // GoToDetails runs before the change notice; when the study already exists it assigns
            // null back through this setter, so the view is notified of null first and then once
            // more on return, ending with no selection.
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

        public string ScheduledFor
        {
            get
            {
                return sheduledFor;
            }
            set
            {
                sheduledFor = value;
                OnPropertyChanged("ScheduledFor");
                // A null or empty value, as set by ClearSearchList, leaves
                // SearchList.ScheduledDateTime as it is; ClearSearchList nulls that range
                // separately.
                if (!string.IsNullOrEmpty(sheduledFor))
                {
                    SetDateRange(ScheduledFor);
                }
            }
        }

        public SearchList SearchList
        {
            get
            {
                return searchList;
            }
            set
            {
                searchList = value;
                OnPropertyChanged("SearchList");
            }
        }

        public DicomWorklistModel DicomWorklistSettings
        {
            get
            {
                return dicomWorklistSettings;
            }
            set
            {
                dicomWorklistSettings = value;
                OnPropertyChanged("DicomWorklistSettings");
            }
        }

        public RelayCommand<string> ToolSelectionCommand { get; set; }

        public ImportWorklist() { initWorklistConstructor(); }

        private void initWorklistConstructor()
        {
            settingRepo = Resolver.Resolve<ISettingsRepository>();
            patientRepo = Resolver.Resolve<IPatientRepository>();
            Patients = new List<PatientDetails>();
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            DicomWorklistSettings = settingRepo.GetDicomWorklistSettings();

            // The endpoints are built once from the settings loaded here, so later changes to the
            // worklist settings are seen only by a new instance.
            scp = new DicmServiceClass
            {
                AET = DicomWorklistSettings.ScpAET,
                IP = DicomWorklistSettings.ScpAddress,
                Port = DicomWorklistSettings.ScpPort
            };
            me = new DicmServiceClass { AET = DicomWorklistSettings.LoaclAET };
            SearchList = new SearchList();

            // SetDateRange matches these same texts again, so both places must use the same
            // localizer keys.
            ScheduledForList = new List<string> {
                Localizer.GetText("TODAY"),
                Localizer.GetText("LAST_TWO_DAYS"),
                Localizer.GetText("CURRENT_WEEK"),
                Localizer.GetText("CURRENT_MONTH")
            };
        }

        private void GoToDetails(PatientDetails selectedPatient)
        {
            // Outside the "NHD" product code, a missing age is computed from the date of birth and
            // saved through Update before any navigation; with no date of birth the age stays
            // null.
            if (ApplicationData.ProductCode != "NHD")
            {
                if (selectedPatient.Age == null)
                {
                    if (selectedPatient.DateOfBirth != null)
                    {
                        selectedPatient.Age = Conversions.CalculateAge((DateTime)selectedPatient.DateOfBirth);
                        patientRepo.Update(selectedPatient);
                    }
                }
            }
            // The repository check decides between two paths: open Registration with the patient
            // flagged as coming from the worklist and in edit mode, or show the study-exists alert
            // and clear the selection.
            if (!patientRepo.CheckAccessionNumberStudyIdExist(selectedPatient))
            {
                selectedPatient.FromImportWorklist = true;
                selectedPatient.IsEditPatient = true;

                PageTurner.ChangePage(Pages.Registration, selectedPatient);
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("STUDY_EXISITS"), "");
                SelectedPatient = null;
            }
        }

        private void SelectTool(string tool)
        {
            switch (tool)
            {
                case "clearworklistsearch":
                    ClearSearchList();
                    break;

                case "searchworklist":
                    SearchWorklistItems();
                    break;
            }
        }

        private void SearchWorklistItems()
        {
            // The search is blocked only when both checks fail. IsPacsConfigured needs non-empty
            // values and a non-zero port, while ArePacsDetailsValid needs each trimmed value
            // longer than one character and ignores the port, so settings with port 0 but valid
            // titles and address still proceed.
            if (!IsPacsConfigured())
            {
                if (!ArePacsDetailsValid())
                {
                    DesktopAlertHelper.ShowDesktopAlert(
                    Localizer.GetText("MESSAGE"),
                    Localizer.GetText("CONFIGURE_WORKLIST_SETTINGS"),
                     "");
                    return;
                }
            }

            // The backing list is cleared in place; the view is not told until the continuation
            // assigns a fresh copy to Patients.
            patients.Clear();
            try
            {
                // The modality filter is set to "OP" on every search, replacing any value already
                // in SearchList.
                SearchList.Modality = "OP";
                #region Fetch list from server
                // Task.Run does not rethrow into this method, so the outer catch only sees errors
                // raised while starting the task; each step inside has its own catch.
                Task.Run(async () =>
                {
                    //VERIFY ECHO
                    try
                    {
                        string result = await DIMSE.Verify(scp, me);

                        // A failed verify only shows an alert, marshalled to the UI thread; the
                        // worklist query still runs afterwards.
                        if (result != "Success")
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                DesktopAlertHelper.ShowDesktopAlert(
                                       Localizer.GetText("MESSAGE"),
                                       Localizer.GetText("ECHO_UNSUCCESS"),
                                        "");
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("error in verifying echo", e);
                    }

                    //GET WORKLIST
                    List<DicomDataset> worklist = new List<DicomDataset>();
                    try
                    {
                        // If the query throws, worklist stays the empty list and
                        // AddWorklistToPatientList reports that no records were found.
                        worklist = await DIMSE.GetWorkList(scp, me, SearchList);
                    }
                    catch(Exception e) { Logger.LogError("error in getting worklist", e); }

                    try
                    {
                        AddWorklistToPatientList(worklist);
                    }
                    catch (Exception e) { Logger.LogError("error adding worklist to patients", e); }
                    
                }).ContinueWith(t =>
                {
                    // Runs after the task and publishes a new list holding whatever was added,
                    // which raises the Patients change notice.
                    Patients = new List<PatientDetails>(patients);
                });
                #endregion Fetch list from server
            }
            catch (Exception e)
            {
                Logger.LogError("error in searching for worklist items", e);
            }
        }

        /// <summary>
        /// Runs on the background thread, so its UI alert goes through the dispatcher; converted
        /// items are appended to the shared patients list.
        /// </summary>
        private void AddWorklistToPatientList(List<DicomDataset> worklist)
        {
            if (worklist.Count > 0)
            {
                foreach (DicomDataset DD in worklist)
                {
                    PatientDetails worklistp = new PatientDetails();

                    string pid = DD.GetSingleValueOrDefault(DicomTag.PatientID, string.Empty);
                    string pname = DD.GetSingleValueOrDefault(DicomTag.PatientName, string.Empty);
                    string pgender = DD.GetSingleValueOrDefault(DicomTag.PatientSex, string.Empty);
                    DateTime pdatetime = DD.GetSingleValueOrDefault(DicomTag.StudyDate, new DateTime());
                    string pstudyid = DD.GetSingleValueOrDefault(DicomTag.StudyInstanceUID, string.Empty);
                    string pstudydescription = DD.GetSingleValueOrDefault(DicomTag.StudyDescription, string.Empty);
                    string preferringphysician = DD.GetSingleValueOrDefault(DicomTag.ReferringPhysicianName, string.Empty);

                    // First throws when the scheduled procedure step sequence has no item, which
                    // ends the loop; items added before that remain, and the caller logs the
                    // error.
                    DicomDataset DDS = DD.GetSequence(DicomTag.ScheduledProcedureStepSequence).First();
                    DateTime pscheduledate = DDS.GetSingleValueOrDefault(DicomTag.ScheduledProcedureStepStartDate, new DateTime());
                    DateTime pscheduletime = DDS.GetSingleValueOrDefault(DicomTag.ScheduledProcedureStepStartTime, new DateTime());

                    string paccessionnumber = DD.GetSingleValueOrDefault(DicomTag.AccessionNumber, string.Empty);
                    DateTime pdateofbirth = DD.GetSingleValueOrDefault(DicomTag.PatientBirthDate, new DateTime());
                    string pweight = DD.GetSingleValueOrDefault(DicomTag.PatientWeight, string.Empty);

                    // The name is split on '^', with the first part going to FirstName and the
                    // second to LastName; for example, "DOE^JOHN" gives FirstName DOE and LastName
                    // JOHN, and a name without '^' leaves LastName null.
                    string[] name = pname.Split('^');
                    pweight = pweight == string.Empty ? null : pweight;
                    preferringphysician = preferringphysician == string.Empty ? null : preferringphysician;
                    pstudydescription = pstudydescription == string.Empty ? null : pstudydescription;

                    worklistp.MRN = pid;
                    worklistp.FirstName = name[0];
                    worklistp.LastName = name.Length > 1 ? name[1] : null;
                    worklistp.Gender = ImageUtil.GetGenderfromCode(pgender);
                    worklistp.LatestVisit = pdatetime;
                    // The default DateTime returned for a missing birth date is mapped to null.
                    worklistp.DateOfBirth = pdateofbirth == new DateTime() ? (DateTime?)null : pdateofbirth;
                    // An empty weight becomes null and Convert.ToDecimal(null) gives 0, so a
                    // missing weight stores 0. "72.6" becomes 73 after Convert.ToInt32 rounds the
                    // decimal, and "72.5" becomes 72 because halves round to even. Text that is
                    // not a number throws.
                    worklistp.CurrentWeight = Convert.ToInt32(Convert.ToDecimal(pweight, CultureInfo.InvariantCulture));
                    worklistp.ReferredDoctor = preferringphysician;
                    worklistp.AccessionNumber = paccessionnumber;
                    worklistp.StudyID = pstudyid;
                    worklistp.StudyDescription = pstudydescription;

                    // Items without a patient ID are left out.
                    if (!IsEmpty(worklistp))
                    {
                        patients.Add(worklistp);
                    }
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    DesktopAlertHelper.ShowDesktopAlert(
                           Localizer.GetText("MESSAGE"),
                           Localizer.GetText("RECORD_NOT_FOUND"),
                           string.Empty);
                });
            }
        }

        private bool IsEmpty(PatientDetails p) => string.IsNullOrEmpty(p.MRN);

        private void ClearSearchList()
        {
            // Resets each search field, including the forced modality, then clears the shared list
            // in place and raises the Patients notice for the same list instance.
            SearchList.PatientId = string.Empty;
            SearchList.PatientName = string.Empty;
            SearchList.AccessionNumber = string.Empty;
            SearchList.Modality = string.Empty;
            SearchList.ScheduledDateTime = null;
            ScheduledFor = null;
            patients.Clear();
            OnPropertyChanged("Patients");
        }

        /// <summary>
        /// A selection that matches none of the four texts falls through with from equal to today,
        /// giving the same range as TODAY.
        /// </summary>
        private void SetDateRange(string selection)
        {
            DateTime today = DateTime.Now;
            DateTime from = DateTime.Now;

            if (selection.Equals(Localizer.GetText("TODAY")))
            {
                from = today = DateTime.Now;
            }
            else if (selection.Equals(Localizer.GetText("LAST_TWO_DAYS")))
            {
                // Goes back two days, so on a Wednesday the range covers Monday to Wednesday.
                from = today.AddDays(-2);
            }
            else if (selection.Equals(Localizer.GetText("CURRENT_WEEK")))
            {
                // In DayOfWeek, Monday is 1 and Sunday is 0. Thursday gives 1-4 = -3, which
                // reaches Monday; Sunday gives 1, which is corrected to -6 so the range starts at
                // the previous Monday.
                int offset = DayOfWeek.Monday - today.DayOfWeek;
                if (offset > 0)
                {
                    offset -= 7;
                }
                from = today.AddDays(offset);
            }
            else if (selection.Equals(Localizer.GetText("CURRENT_MONTH")))
            {
                from = new DateTime(today.Year, today.Month, 1);
            }
            // The range runs from 00:00:01 on the start day to 23:59:00 today.
            SearchList.ScheduledDateTime = new Dicom.DicomDateRange(new DateTime(from.Year, from.Month, from.Day, 0, 0, 1), new DateTime(today.Year, today.Month, today.Day, 23, 59, 0));
        }

        /// <summary>
        /// A single-character or whitespace-only value fails this check.
        /// </summary>
        public bool ArePacsDetailsValid()
        {
            if (DicomWorklistSettings != null)
            {           
                if (DicomWorklistSettings.LoaclAET != null && DicomWorklistSettings.ScpAET != null
                    && DicomWorklistSettings.ScpAddress != null)
                {
                    if (DicomWorklistSettings.LoaclAET.Trim().Length > 1
                        && DicomWorklistSettings.ScpAET.Trim().Length > 1
                        && DicomWorklistSettings.ScpAddress.Trim().Length > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whitespace counts as a value here, unlike in ArePacsDetailsValid.
        /// </summary>
        public bool IsPacsConfigured()
        {
            if (DicomWorklistSettings != null)
            {
                if (DicomWorklistSettings.LoaclAET != null && DicomWorklistSettings.ScpAET != null
                    && DicomWorklistSettings.ScpAddress != null)
                {
                    if (!string.IsNullOrEmpty(DicomWorklistSettings.LoaclAET)
                        && !string.IsNullOrEmpty(DicomWorklistSettings.ScpAET)
                        && !string.IsNullOrEmpty(DicomWorklistSettings.ScpAddress)
                        && DicomWorklistSettings.ScpPort != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
