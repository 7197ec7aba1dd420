/*
 * Collects a new patient's details, derives the age from a separately picked day, month and year,
 * and saves the patient with a first visit. The Date, Month and Year setters call DOB once all
 * three are set, filling Age and choosing Weeks or Years; editing Age away from that value or
 * switching the age type by hand clears the date parts. SavePatient validates, converts a weeks
 * age to years, adds the patient and creates the visit, returning 0 on success, -1 when adding
 * fails and 2 on validation errors. RegisterPatient turns these into alerts and navigation,
 * EndEdit into alerts only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Validation;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class Registration : BaseViewModel
    {
        /// <summary>
        /// Compared with SelectedAgeType: only these exact strings convert or keep the age, any
        /// other stores 0 in StoreAgeInYears.
        /// </summary>
        private const string WEEKS = "Weeks";
        private const string YEARS = "Years";
        /// <summary>
        /// Mirrors the last age type set; DOB writes it before SelectedAgeType so its own type
        /// switch does not clear the date just used.
        /// </summary>
        private string oldAgeType = null;
        private IPatientRepository repo;
        private bool _captureBtnIconVisibility;
        private string _buttonName;
        public RelayCommand<string> Register { get; private set; }
        public RelayCommand Cancel { get; private set; }
        public RelayCommand GenerateMrn { get; private set; }

        public Registration()
        {
            repo = Resolver.Resolve<IPatientRepository>();
            Register = new RelayCommand<string>(RegisterPatient);
            Cancel = new RelayCommand(CancelPatient);
            GenerateMrn = new RelayCommand(CreateMrn);
            Patient = new PatientDetails();
            SelectedGender = new RelayCommand<string>(Gender);
            AgeCondition = new RelayCommand(AgeEdited);
            initDobList();
            // A connected device labels the main button Capture with its icon; otherwise it reads
            // Save.
            if (ApplicationData.IsDeviceConnected)
            {
                NavigateButtonName = Localizer.GetText("CAPTURE");
                CaptureBtnIconVisibility = true;
            }
            else
            {
                NavigateButtonName = Localizer.GetText("SAVE");
                CaptureBtnIconVisibility = false;
            }
        }

        public bool CaptureBtnIconVisibility
        {
            get
            {
                return _captureBtnIconVisibility;
            }
            set
            {
                _captureBtnIconVisibility = value;
                OnPropertyChanged("CaptureBtnIconVisibility");
            }
        }

        public string NavigateButtonName
        {
            get
            {
                return _buttonName;
            }
            set
            {
                _buttonName = value;
                OnPropertyChanged("NavigateButtonName");
            }
        }

        private void AgeEdited()
        {
            // If the edited age no longer matches ageChecker, the age last derived from a date,
            // the birth date and all three parts are cleared. date is reset through the field
            // first, so the Month and Year setters find Date empty and do not call DOB again.
            if (Patient.Age != null)
            {
                if (Patient.Age != ageChecker)
                {
                    Patient.DateOfBirth = null;
                    date = null;
                    OnPropertyChanged("Date");
                    this.Month = null;
                    this.Year = null;
                    OnPropertyChanged("Patient");
                }
            }
        }

        private int age;

        public int Age
        {
            get
            {
                return age;
            }
            set
            {
                // Writes the raw value into patient.Age, so while Weeks is selected it holds weeks
                // until SavePatient converts them.
                age = value;
                patient.Age = age;

                OnPropertyChanged("Age");
            }
        }

        private string date;

        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
                OnPropertyChanged("Date");
                // DOB runs only when the other two parts are non-empty, so the three can be picked
                // in any order and the age appears once the last is set.
                if (!string.IsNullOrEmpty(Month) && !string.IsNullOrEmpty(Year))
                {
                    DOB();
                }
            }
        }

        private string month;

        public string Month
        {
            get { return month; }
            set
            {
                month = value;
                OnPropertyChanged("Month");
                if (!string.IsNullOrEmpty(Date) && !string.IsNullOrEmpty(Year))
                {
                    DOB();
                }
            }
        }

        private string year;

        public string Year
        {
            get { return year; }
            set
            {
                year = value;
                OnPropertyChanged("Year");
                if (!string.IsNullOrEmpty(Date) && !string.IsNullOrEmpty(Month))
                {
                    DOB();
                }
            }
        }

        public List<int> DateList { get; set; }

        public List<string> MonthList { get; set; }

        public List<int> YearList { get; set; }
        public List<string> YearWeeks { get; set; }

        private bool isMrnGenerated;

        public bool IsMrnGenerated
        {
            get
            {
                return isMrnGenerated;
            }
            set
            {
                isMrnGenerated = value;
                OnPropertyChanged("IsMrnGenerated");
            }
        }

        public string MRN
        {
            get
            {
                return patient.MRN;
            }
            set
            {
                // A blank or whitespace MRN clears the generated flag and ends the edit
                // transaction; any other value starts one. A value differing from generatedMrn
                // while the flag is set clears the flag.
                if (value != patient.MRN)
                {
                    patient.MRN = value;
                    if (value.Trim() == string.Empty)
                    {
                        IsMrnGenerated = false;
                        CancelEdit();
                    }
                    else
                    {
                        BeginEdit();
                    }
                    if ((generatedMrn != value) && IsMrnGenerated)
                    {
                        IsMrnGenerated = false;
                    }
                    OnPropertyChanged("MRN");
                }
            }
        }

        /// <summary>
        /// Last MRN produced by CreateMrn, or empty; the MRN setter compares against it.
        /// </summary>
        public string generatedMrn;
        private PatientDetails patient;

        public PatientDetails Patient
        {
            get
            {
                return patient;
            }
            set
            {
                patient = value;
                OnPropertyChanged("Patient");
            }
        }

        public override object Data
        {
            get { return Patient; }
            set
            {
                // Only PatientDetails replaces Patient; MRN is re-notified because it reads
                // through to the new patient.
                if (value is PatientDetails)
                {
                    Patient = (PatientDetails)value;
                    OnPropertyChanged("MRN");
                }
            }
        }

        public override bool InTransaction { get; set; }

        private string selectedAgeType;

        public string SelectedAgeType
        {
            get
            {
                return selectedAgeType;
            }
            set
            {
                if (selectedAgeType == value)
                {
                    return;
                }

                // A manual switch finds the current type equal to oldAgeType and clears the date
                // parts and Age. DOB sets oldAgeType to the new type first, so the test fails and
                // its date survives: switching Years to Weeks by hand clears everything, while a
                // date under one year old keeps it.
                if (selectedAgeType != null && oldAgeType != null && selectedAgeType == oldAgeType)
                {
                    Patient.DateOfBirth = null;
                    date = null;
                    OnPropertyChanged("Date");
                    this.Month = null;
                    this.Year = null;
                    Age = 0;
                }

                selectedAgeType = value;
                oldAgeType = selectedAgeType;

                // Re-stores the age held before the switch under the new type; after a manual
                // switch it is 0.
                StoreAgeInYears(age);
                OnPropertyChanged("SelectedAgeType");
            }
        }

        public RelayCommand AgeCondition { get; private set; }

        private void StoreAgeInYears(int age)
        {
            if (SelectedAgeType == WEEKS)
            {
                patient.Age = Conversions.ConvertWeeksToYears(age);
            }
            else if (SelectedAgeType == YEARS)
            {
                patient.Age = age;
            }
            else
            {
                patient.Age = 0;
            }
        }

        private void initDobList()
        {
            DateList = new List<int>();
            // Days 1 to 31 for every month; impossible combinations such as 31 Feb fail when DOB
            // or SavePatient parses the date.
            for (int i = 1; i <= 31; i++)
            {
                DateList.Add(i);
            }
            OnPropertyChanged("DateList");

            MonthList = new List<string> { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
            OnPropertyChanged("MonthList");

            DateTime currentDate = DateTime.Now;
            int currentYear = currentDate.Year;
            string convertedCurrentYear = currentYear.ToString();
            int currentVal = Convert.ToInt32(convertedCurrentYear);

            YearList = new List<int>();
            for (int j = currentVal; j >= 1924; j--)
            {
                YearList.Add(j);
            }
            OnPropertyChanged("YearList");
        }

        private void DOB()
        {
            try
            {
                if (!string.IsNullOrEmpty(Date) && !string.IsNullOrEmpty(Month) && !string.IsNullOrEmpty(Year))
                {
                    // The parts are joined without separators, e.g. "5" and "Mar" followed by the
                    // year, and parsed by Convert.ToDateTime; a failed parse resets Age to 0 and
                    // shows the invalid-date alert.
                    DateTime yearsmonthsdays = Convert.ToDateTime(Date + Month + Year);

                    int y = Conversions.CalculateAge(yearsmonthsdays);
                    // Zero whole years switches to Weeks and stores the age in weeks; otherwise
                    // Years. ageChecker keeps the derived value so AgeEdited can tell a typed age
                    // from a calculated one.
                    if (y == 0)
                    {
                        oldAgeType = WEEKS;
                        SelectedAgeType = WEEKS;
                        Age = ageChecker = Conversions.CalculateDobToWeeks(yearsmonthsdays);
                    }
                    else
                    {
                        oldAgeType = YEARS;
                        SelectedAgeType = YEARS;
                        Age = ageChecker = y;
                    }
                }
                else
                {
                    string message = Localizer.GetText("DATE_INVALID");
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ATTENTION"), message);
                }
            }
            catch (Exception ex)
            {
                Age = 0;
                string message = Localizer.GetText("DATE_INVALID");
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ATTENTION"), message);
                Logger.LogError("Error while converting DOB to DATE TIME format", ex);
            }
        }

        /// <summary>
        /// Subtracts the years and takes one off when today's day of the year is earlier than the
        /// birth day's: birth on day 200, today day 100, 24 years later gives 23.
        /// </summary>
        private static int CalculateAge(DateTime dateOfBirth)
        {
            int age = 0;
            age = DateTime.Now.Year - dateOfBirth.Year;
            if (DateTime.Now.DayOfYear < dateOfBirth.DayOfYear)
                age = age - 1;
            return age;
        }

        public RelayCommand<string> SelectedGender { get; set; }

        private void Gender(string value)
        {
            patient.Gender = value;
        }

        /// <summary>
        /// Age last derived from a date of birth; AgeEdited compares Patient.Age against it.
        /// </summary>
        public int ageChecker;

        public void RegisterPatient(string obj)
        {
            // Only 0 reaches the audit log and navigation; -1 shows the already-exists message and
            // 2 stops, its errors already shown.
            var saveStatus = SavePatient(obj);
            switch (saveStatus)
            {
                case 0:
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("REGISTRATION"),
                        Localizer.GetText("PATIENT_REGISTERED_SUCCESSFULLY"), "");
                    break;
                case -1:
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("REGISTRATION"),
                        Localizer.GetText("PATIENT_ALREADY_EXIST"));
                    return;
                case 2:
                    return;
            }

            UpdateAuditLog();
            // "Capture" opens the capture page with the applied preset set when a device is
            // connected, otherwise the EMR page; "MoreInfo" opens EMR in edit mode; "Save" stays
            // here.
            if (obj == "Capture")
            {
                if (ApplicationData.IsDeviceConnected)
                {
                    // Making it the default preset - 10
                    ApplicationData.AppliedCustomPreSet = CustomPreSet.Preset_Three;
                    PageTurner.ChangePage(Pages.Capture, patient);
                }
                else
                {
                    PageTurner.ChangePage(Pages.EMR, patient);
                }
            }
            else if (obj == "MoreInfo")
            {
                patient.IsEditPatient = true;
                PageTurner.ChangePage(Pages.EMR, patient);
            }
        }

        private void UpdateAuditLog()
        {
            // Runs only after a successful add, so PatientID is the new patient's; the MRN is the
            // new value and the old value is empty.
            AuditTrailModel auditModel = new AuditTrailModel()
            {
                TableName = "Patient",
                PrimaryKey = Patient.PatientID.ToString(),
                ColumnName = "PatientRegistration",
                NewValue = Patient.MRN,
                OldValue = string.Empty,
                Date = DateTime.Now
            };
            new SettingsRepository().AddAuditLogs(auditModel);
        }

        private int SavePatient(string obj)
        {
            string errMessage = string.Empty;
            // All validation errors are collected into one newline-separated message shown
            // together.
            if (Patient != null)
            {
                if (!InputValidator.ValidateMrn(Patient.MRN))
                    errMessage += Localizer.GetText("INVALID_MRN") + "\n";
                if (!InputValidator.ValidatePhoneNumber(Patient.Phone))
                    errMessage += Localizer.GetText("PHONE_INVALID") + "\n";
                if (!InputValidator.ValidateAge(Patient.Age))
                    errMessage += Localizer.GetText("AGE_INVALID") + "\n";
                if (!InputValidator.ValidateEmail(Patient.Email))
                    errMessage += Localizer.GetText("EMAIL_INVALID") + "\n";
                // A complete date is parsed into DateOfBirth; a partly filled one is an error, and
                // an empty one leaves DateOfBirth unchanged.
                if (!string.IsNullOrEmpty(Date) && !string.IsNullOrEmpty(Month) && !string.IsNullOrEmpty(Year))
                {
                    string dob = Date + Month + Year;
                    if (!string.IsNullOrEmpty(dob))
                    {
                        try
                        {
                            DateTime convertedDate = Convert.ToDateTime(dob);
                            patient.DateOfBirth = convertedDate;
                        }
                        catch (Exception ex)
                        {
                            errMessage += Localizer.GetText("DATE_INVALID") + "\n";
                            Logger.LogError("Error while populating DOB field", ex);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Date) || !string.IsNullOrEmpty(Month) || !string.IsNullOrEmpty(Year))
                    {
                        if (string.IsNullOrEmpty(Year) || string.IsNullOrEmpty(Month) || string.IsNullOrEmpty(Date))
                        {
                            errMessage += Localizer.GetText("DATE_INVALID") + "\n";
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(errMessage))
            {
                // Weeks become years at save time from the age field, clamped at 0; with no type
                // chosen AgeType is stored as Unknown.
                if (SelectedAgeType != null && SelectedAgeType == WEEKS)
                {
                    var convert = Conversions.ConvertWeeksToYears(age);
                    patient.Age = convert < 0 ? 0 : convert;
                }

                patient.AgeType = SelectedAgeType == null ? AgeType.Unknown.ToString() : SelectedAgeType;

                patient.MrnLocalId = string.IsNullOrEmpty(patient.MrnLocalId) ? Guid.NewGuid().ToString() : patient.MrnLocalId;

                // "MoreInfo" needs only a non-null result from Add, while "Capture" and "Save"
                // also need a positive PatientID. On failure Patient becomes an empty record,
                // resetting the form; any other command value returns -1 without saving.
                if (obj == "MoreInfo")
                {
                    // For save Button from EMR page

                    Patient = repo.Add(Patient);
                    if (patient != null)
                    {
                        return CreateNewVisit();
                    }
                    else
                    {
                        Patient = new PatientDetails();
                        // Error occurred during patient creation;
                        return -1;
                    }
                }
                else if (obj == "Capture" || obj == "Save")
                {
                    Patient = repo.Add(Patient);
                    if (patient != null && patient.PatientID > 0)
                    {
                        return CreateNewVisit();
                    }
                    else
                    {
                        this.Patient = new PatientDetails();
                        // Error occurred during patient creation;
                        return -1;
                    }
                }

                // Invalid Navigate button name
                return -1;
            }
            else
            {
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ATTENTION"), errMessage);
            }
            return 2;
        }

        private void CancelPatient()
        {
            // With an MRN edit pending, a confirm result above 0 keeps the user here; otherwise
            // the transaction is dropped and the patient list opens.
            if (InTransaction)
            {
                // have cancellation window
                if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("CANCEL_THE_PATIENT_REGISTRATION"), "Yes", "No") > 0)
                {
                    return;
                }
                else
                {
                    InTransaction = false;
                }
            }
            PageTurner.ChangePage(Pages.PatientList, null);
        }

        private void CreateMrn()
        {
            if (IsMrnGenerated)
            {
                // generatedMrn is assigned before MRN, so the MRN setter sees them equal and keeps
                // the flag; clearing empties both, which drops the flag and ends the edit through
                // that setter.
                MRN = generatedMrn = ContentFormater.GetUniqueID(ApplicationData.ProductCode);
                OnPropertyChanged("Patient");
            }
            else
            {
                MRN = generatedMrn = string.Empty;
            }
        }

        private int CreateNewVisit()
        {
            // A positive ID from AddVisit becomes LatestVisitId and yields 0; anything else yields
            // -1.
            Patient.LatestVisitPath = ImageUtil.CreateVisitPath();
            Patient.LatestVisit = DateTime.Now;
            int result = repo.AddVisit(Patient);
            if (result > 0)
            {
                Patient.LatestVisitId = result;
                OnPropertyChanged("Patient");
                return 0;
            }
            return -1;
        }

        public override void BeginEdit()
        {
            InTransaction = true;
        }

        public override void EndEdit()
        {
            // Saves as "Save" only with a pending edit, without audit log or navigation; success
            // clears InTransaction, while -1 and 2 keep the edit pending.
            if (InTransaction)
            {
                switch (SavePatient("Save"))
                {
                    case 0:
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("REGISTRATION"),
                            Localizer.GetText("PATIENT_REGISTERED_SUCCESSFULLY"), "");
                        InTransaction = false;
                        break;
                    case -1:
                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("REGISTRATION"),
                            Localizer.GetText("PATIENT_ALREADY_EXIST"));
                        InTransaction = true;
                        break;
                    case 2:
                        InTransaction = true;
                        break;
                    default:
                        break;
                }
            }
        }

        public override void CancelEdit()
        {
            InTransaction = false;
        }
    }
}
