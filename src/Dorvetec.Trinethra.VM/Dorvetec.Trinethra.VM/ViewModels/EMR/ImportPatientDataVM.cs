/*
 * Reads patients from a user-chosen CSV file, maps recognised columns onto PatientDetails objects
 * and hands the valid ones to the patient repository for saving. ExecuteOpenFileDialog stores the
 * chosen path in SelectedPath, which ImportPatientDetails later opens; the import refuses to run
 * without a path or while the file is locked. Each row is checked for an MRN column with data and
 * a non-blank first name before any field is copied. Failing rows are collected by row number, and
 * the outcome is reported through desktop alerts or a summary window. After a run, PatientData
 * holds only the patients the repository returned with a positive PatientID.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CsvHelper;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class ImportPatientDataVM : BaseViewModel
    {
        private IPatientRepository repo;
        private string _selectedPath;
        private List<PatientDetails> patientData;

        /// <summary>
        /// Patients the repository saved in the last import, that is, those returned with PatientID
        /// above zero; the setter raises no change notice, so the view sees this list through
        /// PatientData, which is set from it at the end of an import.
        /// </summary>
        private List<PatientDetails> _savedPatients = new List<PatientDetails>();

        public List<PatientDetails> SavedPatients
        {
            get { return _savedPatients; }
            set
            {
                if (_savedPatients == value) return;
                _savedPatients = value;
            }
        }

        public string SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            set
            {
                _selectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }

        public RelayCommand OpenfileDialog { get; private set; }
        public RelayCommand ImportPatientCommand { get; private set; }

        /// <summary>
        /// OpenfileDialog must set SelectedPath before ImportPatientCommand can do any work, since
        /// the import stops with an alert on an empty path.
        /// </summary>
        public ImportPatientDataVM()
        {
            repo = Resolver.Resolve<IPatientRepository>();
            OpenfileDialog = new RelayCommand(ExecuteOpenFileDialog);
            ImportPatientCommand = new RelayCommand(ImportPatientDetails);
        }

        /// <summary>
        /// Holds the repository result during an import and is then replaced by SavedPatients; the
        /// backing field is also filled directly with parsed rows inside ImportPatientDetails,
        /// without a notice, until the repository call assigns through this property.
        /// </summary>
        public List<PatientDetails> PatientData
        {
            get
            {
                return patientData;
            }
            set
            {
                patientData = value;
                OnPropertyChanged("PatientData");
            }
        }

        /// <summary>
        /// Runs the whole import on the calling thread: check the path, parse the CSV, save through
        /// the repository and report. Exceptions thrown inside the outer try are only logged, so
        /// such a failure shows no alert of its own.
        /// </summary>
        private void ImportPatientDetails()
        {
            if (string.IsNullOrEmpty(SelectedPath)) {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_FILE_TO_IMPORT"), "");
                return;
            }

            // A file still held open by another program is reported, and the import stops before
            // any reading.
            if (FileDirectoryHelper.IsFileLocked(new System.IO.FileInfo(SelectedPath)))
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_CLOSE_SELECTED_FILE"), string.Empty);
                return;
            }

            // The reader wraps the opened stream; the using block below disposes it once the rows
            // are read.
            var reader = new CsvReader(new System.IO.StreamReader(System.IO.File.OpenRead(SelectedPath)));

            patientData = new List<PatientDetails>();
            try
            {
                #region Iterate through each record to validate data.
                string prepareString;
                List<string> failedToExportRows = new List<string>();
                int readCount = 0;
                using (reader)
                {
                    // The first Read loads the first line and ReadHeader turns it into the header
                    // record, so every later Read returns a data row; a file holding only a header
                    // yields no patients.
                    reader.Read(); reader.ReadHeader();
                    while (reader.Read())
                    {
                        var patient = new PatientDetails();
                        // Counts every data row read, including rows later skipped or failed, and
                        // is reported as the number of records for import.
                        readCount += 1;
                        var mandatoryId = false;
                        var mandatoryIdHasData = false;
                        var mandatoryfirstName = false;
                        // This first pass over the headers only sets the three flags; a row
                        // missing the MRN column, an MRN value or a first name is skipped without
                        // being counted as failed, because its patient keeps a null MRN.
                        foreach (var item in reader.Context.HeaderRecord)
                        {
                            // preparing the string by removing all the spaces and making the string to lowercase to prevent user misspelling field headers
                            prepareString = item.Trim().Replace(" ", "").ToLower();

                            // After normalisation, headers such as " ID (MRN) " and "Id(Mrn)" both
                            // match "id(mrn)".
                            if (prepareString == "id(mrn)")
                            {
                                mandatoryId = true;
                                if (!string.IsNullOrWhiteSpace(reader.GetField(item)))
                                {
                                    mandatoryIdHasData = true;
                                }
                            }

                            if (prepareString == "firstname")
                            {
                                if (!string.IsNullOrWhiteSpace(reader.GetField(item)))
                                {
                                    mandatoryfirstName = true;
                                }
                            }
                        }

                        // Any exception while copying fields, for example a non-numeric age or an
                        // unreadable date, records the row number and moves to the next row
                        // without adding the patient.
                        try
                        {
                            #region Import Patient Details to patientObj
                            if (mandatoryId && mandatoryIdHasData && mandatoryfirstName)
                            {
                                foreach (var headerText in reader.Context.HeaderRecord)
                                {
                                    // preparing the string by removing all the spaces and making the string to lowercase to prevent user misspelling field headers
                                    prepareString = headerText.Trim().Replace(" ", "").ToLower();
                                    switch (prepareString)
                                    {
                                        case "id(mrn)":
                                            if (reader.GetField(headerText) != null && !String.IsNullOrEmpty(reader.GetField(headerText)))
                                            {
                                                var mrn = reader.GetField(headerText);
                                                // An MRN is kept only if every character is a
                                                // letter, digit or hyphen and the value is not the
                                                // literal text NULL; "AB-12" is kept, while "AB 12"
                                                // or "AB/12" leaves MRN null, so the row is dropped
                                                // without a failure entry.
                                                if (mrn.All(c => Char.IsLetterOrDigit(c) || c == '-'))
                                                {
                                                    if (reader.GetField(headerText) != "NULL")
                                                    {
                                                        patient.MRN = mrn;
                                                    }
                                                }
                                            }
                                            break;

                                        case "firstname":
                                            patient.FirstName = reader.GetField(headerText);
                                            break;

                                        case "lastname":
                                            patient.LastName = reader.GetField(headerText);
                                            break;

                                        case "gender":
                                            patient.Gender = reader.GetField(headerText);
                                            break;

                                        case "age(years)":
                                            if (reader.GetField(headerText) != null && !String.IsNullOrEmpty(reader.GetField(headerText)))
                                            {
                                                // Convert.ToInt16 throws on text such as "40y" or on
                                                // values beyond 32767, which sends the row to the
                                                // failed list.
                                                patient.Age = Convert.ToInt16(reader.GetField(headerText));
                                            }
                                            break;

                                        case "dateofbirth(dd/mm/yyyy)":
                                            if (reader.GetField(headerText) != null && !String.IsNullOrEmpty(reader.GetField(headerText)))
                                            {
                                                DateTime date;
                                                // Day-first text like "5/3/1980" parses as 5 March
                                                // 1980 under the invariant culture; anything else
                                                // falls back to Convert.ToDateTime with the current
                                                // culture, which throws on text it cannot read and
                                                // fails the row.
                                                if (!DateTime.TryParseExact(reader.GetField(headerText).Trim(), "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                                {
                                                    date = Convert.ToDateTime(reader.GetField(headerText));
                                                }
                                                // Formatting as dd-MMM-yyyy and parsing back keeps
                                                // only the date part, so any time of day in the cell
                                                // is dropped.
                                                patient.DateOfBirth = Convert.ToDateTime(date.Date.ToString("dd-MMM-yyyy"));
                                            }
                                            break;

                                        case "phone":
                                            patient.Phone = reader.GetField(headerText);
                                            break;

                                        case "email":
                                            patient.Email = reader.GetField(headerText);
                                            break;

                                        case "addressline1":
                                            patient.AddressLine1 = reader.GetField(headerText);
                                            break;

                                        case "addressline2":
                                            patient.AddressLine2 = reader.GetField(headerText);
                                            break;

                                        case "city":
                                            patient.City = reader.GetField(headerText);
                                            break;

                                        case "state":
                                            patient.State = reader.GetField(headerText);
                                            break;

                                        case "country":
                                            patient.Country = reader.GetField(headerText);
                                            break;

                                        case "zipcode":
                                            patient.Zip = reader.GetField(headerText);
                                            break;
                                    }
                                }
                            }
                            #endregion Import Patient Details to patientObj
                        }
                        catch (Exception ex)
                        {
                            // Context.Row is the reader's current row number, which is what
                            // appears in the summary list.
                            failedToExportRows.Add(reader.Context.Row.ToString());
                            Logger.LogError("Error while importing patient details", ex);
                            continue;
                        }
                        #region Add patientObj to patientData
                        // Only patients with an accepted MRN reach the repository; this also
                        // filters out rows that failed the mandatory checks.
                        if (patient.MRN != null)
                        {
                            patientData.Add(patient);
                        }
                        #endregion
                    }
                }
                #endregion Iterate through each record to validate data.

                #region Import data
                #region calling impoter
                if (patientData != null && patientData.Count > 0)
                {
                    // The repository returns the list it processed; entries whose PatientID is
                    // zero or below are treated as not saved when SavedPatients is built.
                    PatientData = this.repo.ImportPatientDetails(patientData);
                    SavedPatients = PatientData.Where(p => p.PatientID > 0).ToList();

                    #region Import Alert
                    // Success is shown only when no row failed and at least one patient was saved;
                    // when nothing was saved the already-present alert appears even if some rows
                    // also failed, and any failures add the summary window below.
                    if (failedToExportRows.Count == 0 && SavedPatients.Count > 0)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("IMPORT_PATIENT_DETAILS"), Localizer.GetText("DATA_IMPORTED_SUCCESSFULLY"), "Icons/Transparent/register.png");
                    }
                    else if (SavedPatients.Count == 0)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("IMPORT_PATIENT_DETAILS"), Localizer.GetText("RECORD_ALREADY_PRESENT"), "Icons/Transparent/register.png");
                    }

                    if (failedToExportRows.Count > 0)
                    {
                        // Row numbers are joined with commas and the trailing comma trimmed; for
                        // example, failures on rows 3 and 7 give "3,7".
                        StringBuilder failedFiles = new StringBuilder();
                        string failedRows = "";
                        foreach (var item in failedToExportRows)
                        {
                            failedFiles.Append(string.Format("{0},", item));
                        }
                        failedRows = failedFiles.ToString();
                        failedRows = failedRows.TrimEnd(',');
                        // The imported figure shown is patientData.Count, meaning the rows that
                        // parsed with an accepted MRN before the repository call.
                        DesktopAlertHelper.ShowRadConfirmWindow(
                            string.Format(
                                @"Summary
                                    records for import: {0}
                                    records imported: {1}
                                    records failed to import: {2} (Row(s): {3})",
                                readCount.ToString(),
                                patientData.Count,
                                failedToExportRows.Count.ToString(),
                                failedRows),
                            "Ok", null);
                    }

                    #endregion Import Alert
                }
                else
                {
                    // Reached when no row produced a patient with an MRN, including when the file
                    // has no data rows.
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("IMPORT_PATIENT_DETAILS"), Localizer.GetText("NO_DATA_TO_IMPORT"), "Icons/Transparent/register.png");
                }
                #endregion calling impoter
                // The view ends up showing only saved patients; on the no-data branch
                // SavedPatients is not reassigned, so it still holds the previous import's list or
                // the initial empty list.
                PatientData = SavedPatients;
                #endregion Import data
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while importing patient details", ex);
            }
        }

        /// <summary>
        /// Only a confirmed choice, where ShowDialog returns true, replaces SelectedPath, so
        /// cancelling keeps the earlier path.
        /// </summary>
        private void ExecuteOpenFileDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".csv";
            openFileDialog.Filter = @"CSV file (*.csv)|*.csv| All Files (*.*)|*.*";
            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                SelectedPath = openFileDialog.FileName;
            }
        }
    }
}
