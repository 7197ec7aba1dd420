/*
 * Exports patient visit data for a chosen date range into a folder the user picks, and drives the
 * bound commands for that screen. Picking a folder records the destination path and the free space
 * on its drive. A preview command lists the matching visits. Two file exports first check the
 * dates, the path, write access and an estimated size against that free space, then copy on a
 * background task and report back on the UI thread, where they also write an audit entry. The
 * patient export writes JSON text files and images for each visit, the report export copies report
 * folders, and the DICOM export starts a separate executable with the range and path.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class PatientDataExport : BaseViewModel
    {
        /// <summary>
        /// Supplies the date-filtered patient and visit rows and, for each visit, its image list;
        /// both exports and the preview read rows through it.
        /// </summary>
        private IPatientRepository repo;
        private IVisitRepository Visitrepo;

        /// <summary>
        /// An empty string means no destination is chosen, and every export guard tests for that
        /// before doing any work.
        /// </summary>
        private string _selectedPath;
        /// <summary>
        /// Scratch paths that each export loop overwrites on every row, so they are only meaningful
        /// inside the current iteration.
        /// </summary>
        private string _PatientDirectoryPath;
        private string _VisitDirectoryPath;
        /// <summary>
        /// Set only by ExecuteOpenFileDialog, together with the free space below. If SelectedPath
        /// is set any other way, the free space stays 0, and any export whose estimated size is
        /// above 0 fails the space check.
        /// </summary>
        private string selectedDir;
        private double freeSpaceInSelectedDir;

        /// <summary>
        /// Set as a side effect by DOB ("weeks", "Years" or empty) and read right after
        /// serialization in WritePatientData to rename the Age key; an empty value leaves the key
        /// unchanged.
        /// </summary>
        string caption;

        /// <summary>
        /// Built by the export size loops as a space-separated list of patient IDs, one entry per
        /// row, so a patient with three visits appears three times. UpdateAuditLog stores it as the
        /// audit primary key.
        /// </summary>
        private string exportPatientList;
        /// <summary>
        /// Both dates start at midnight today; each command widens them to whole days before it
        /// uses them.
        /// </summary>
        private DateTime _startDate = DateTime.Now.Date;
        private DateTime _endDate = DateTime.Now.Date;
        public string SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            set
            {
                _selectedPath = value;
                base.OnPropertyChanged("SelectedPath");
            }
        }
        private List<PatientDetails> patientList;
        public List<PatientDetails> PatientList
        {
            get { return patientList; }
            set
            {
                patientList = value;
                OnPropertyChanged("PatientList");
            }
        }
        /// <summary>
        /// Filled only by ShowPatientDetails for display; the exports fetch their own rows into
        /// PatientVisitDataList.
        /// </summary>
        private List<PatientVisitDataExportModel> patientvisitList;

        public List<PatientVisitDataExportModel> PatientVisitList
        {
            get { return patientvisitList; }
            set
            {
                patientvisitList = value;
                OnPropertyChanged("PatientVisitList");
            }
        }

        /// <summary>
        /// Filled by both file exports, then read by the background copy loops and by the JSON
        /// writers, which each pick out one patient or visit from it.
        /// </summary>
        private List<PatientVisitDataExportModel> patientvisitdataList;

        public List<PatientVisitDataExportModel> PatientVisitDataList
        {
            get { return patientvisitdataList; }
            set
            {
                patientvisitdataList = value;
                OnPropertyChanged("PatientVisitDataList");
            }
        }
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged("StartDate");
            }
        }
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged("EndDate");
            }
        }


        /// <summary>
        /// True while a background export runs; the continuation or the outer catch sets it back to
        /// false.
        /// </summary>
        private bool exportProgress;
        public bool ExportProgress
        {
            get { return exportProgress; }
            set
            {
                exportProgress = value;
                OnPropertyChanged("ExportProgress");
            }
        }

        /// <summary>
        /// Chooses between stamping patient text onto copied images and copying them unchanged, and
        /// picks the audit column name written after a patient export.
        /// </summary>
        private bool exportwithdemographics;

        public bool ExportWithDemographics
        {
            get { return exportwithdemographics; }
            set
            {
                exportwithdemographics = value;
                OnPropertyChanged("ExportWithDemographics");
            }
        }
        public RelayCommand OpenfileDialog { get; private set; }

        public RelayCommand DicomExport { get; private set; }

        public RelayCommand Export { get; private set; }
        public RelayCommand ReportExport { get; private set; }

        public RelayCommand ExportPatientCommand { get; private set; }


        string status;
        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// Resolves the repositories, starts with an empty destination and no known free space, and
        /// wires each bound command to its handler.
        /// </summary>
        public PatientDataExport()
        {

            repo = Resolver.Resolve<IPatientRepository>();
            Visitrepo = Resolver.Resolve<IVisitRepository>();
            PatientList = new List<PatientDetails>();
            if (string.IsNullOrWhiteSpace(SelectedPath))
            {
                // SelectedPath begins empty, so every export shows the missing-path alert until a
                // folder is picked.
                SelectedPath = "";

            }
            selectedDir = "";
            freeSpaceInSelectedDir = 0;
            OpenfileDialog = new RelayCommand(ExecuteOpenFileDialog);
            DicomExport = new RelayCommand(DicomExportDetails);
            ExportPatientCommand = new RelayCommand(ShowPatientDetails);
            Export = new RelayCommand(ExportPatientData);
            ReportExport = new RelayCommand(ExportReportData);
            ExportProgress = false;

        }

        /// <summary>
        /// Only a Yes answer starts the report export; any other dialog result returns without
        /// action.
        /// </summary>
        private void ExportReportData()
        {
            var confirmResult = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("Dialog_data_export"), "Yes", "No");
            if (confirmResult == (int)CustomDialogResult.OkOrYes)
            {
                ExportReportDetails();
            }
        }

        /// <summary>
        /// Same confirmation as the report export, leading to the patient data export.
        /// </summary>
        private void ExportPatientData()
        {
            var confirmResult = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("Dialog_data_export"), "Yes", "No");
            if (confirmResult == (int)CustomDialogResult.OkOrYes)
            {
                ExportPatientDetails();
            }
        }

        /// <summary>
        /// Validates the range and path, then hands the export to an external DicomExport.exe found
        /// under the application's bin folder. It does not wait for that process or read its
        /// outcome.
        /// </summary>
        private void DicomExportDetails()
        {

            // Widening writes back through the bound properties, so the view shows the adjusted
            // values. A repeated run gives the same result, because start and end of day are
            // stable under reapplication.
            StartDate = StartOfDay(StartDate);
            EndDate = EndOfDay(EndDate);
            DateTime today_Date = DateTime.Now;
            try
            {
                // Rejects a range whose start or end lies after today, or whose end precedes its
                // start. For example, a start of yesterday with an end of today passes, while an
                // end of tomorrow fails.
                if (EndDate.Date > today_Date.Date || StartDate.Date > today_Date.Date || EndDate.Date < StartDate.Date)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_APPROPRIATE_DATES"), "");
                    return;
                }
                if (string.IsNullOrEmpty(SelectedPath))
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_FILE_PATH"), "");
                    return;
                }

                if (StartDate.Date <= EndDate.Date)
                {
                    // export code
                    var dir = System.AppDomain.CurrentDomain.BaseDirectory;
                    // Keeps the part of the base directory before the first "\bin". For example,
                    // "C:\App\bin\Debug\" gives "C:\App", and the executable path becomes
                    // "C:\App\bin\DicomExport\DicomExport.exe". Without any "\bin", the whole
                    // directory is used.
                    var folder = dir.Split(new string[] { @"\bin" }, StringSplitOptions.None);

                    // Looks for a running process with that name, so the new run either starts
                    // fresh or first ends the earlier instance.
                    Process[] expressProcess = Process.GetProcessesByName("DicomExport");
                    Logger.LogInfo(folder[0] + @"\bin\DicomExport\DicomExport.exe");
                    if (expressProcess.Length == 0)
                    {
                        var start = StartDate.ToString("yyyyMMddHHmmss");
                        var end = EndDate.ToString("yyyyMMddHHmmss");
                        Process process = new Process();
                        // Builds three quoted arguments: start and end as yyyyMMddHHmmss, then the
                        // path. A whole-day range of one day yields the suffixes 000000 and
                        // 235959.
                        process.StartInfo.Arguments = $"\"{start}\" \"{end}\" {QuoteArgument(SelectedPath)}";
                        process.StartInfo.FileName = folder[0] + @"\bin\DicomExport\DicomExport.exe";
                        Logger.LogInfo(process.StartInfo.FileName + " is running");
                        process.Start();
                    }
                    else

                    {
                        //if app launched kill that application
                        expressProcess[0].Kill();
                        // When an instance is already running, the first one found is killed
                        // without waiting for it to exit. A new one starts only if the executable
                        // file exists.
                        Process process = new Process();
                        if (File.Exists(folder[0] + @"\bin\DicomExport\DicomExport.exe"))
                        {
                            process.StartInfo.Arguments = $"\"{StartDate.ToString("yyyyMMddHHmmss")}\" \"{EndDate.ToString("yyyyMMddHHmmss")}\" {QuoteArgument(SelectedPath)}";
                            process.StartInfo.FileName = folder[0] + @"\bin\DicomExport\DicomExport.exe";
                            Logger.LogInfo(process.StartInfo.FileName + " is running");
                            process.Start();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the user gets no alert.
                Logger.LogError("Exception while exporting as dicom", ex);
            }
        }

        /// <summary>
        /// Wraps a value in double quotes for a Windows command line. Backslashes just before a
        /// closing quote are halved by the standard argument parser, so trailing ones are doubled
        /// first. Null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string text = value ?? string.Empty;
            // Counts trailing backslashes. For example, "D:\Out\" has one, so the result is
            // "D:\Out\\" wrapped in quotes, which parses back to D:\Out\.
            int trailingBackslashes = text.Length - text.TrimEnd('\\').Length;
            return "\"" + text + new string('\\', trailingBackslashes) + "\"";
        }


        /// <summary>
        /// Last millisecond of the given day (23:59:59.999). Used so a filter on the end date
        /// includes the whole day.
        /// </summary>
        static DateTime EndOfDay(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999);
        }
        /// <summary>
        /// Midnight of the given day. Paired with EndOfDay so that a single-day range still spans
        /// the full day.
        /// </summary>
        static DateTime StartOfDay(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 00, 00, 00, 00);
        }

        /// <summary>
        /// Copies each matching visit's report folder to the destination. It runs the same checks
        /// as the patient export, except for the existing-files prompt, and sizes the reports
        /// rather than the visit folders.
        /// </summary>
        private void ExportReportDetails()
        {

            try
            {
                bool exportRes;

                StartDate = StartOfDay(StartDate);
                EndDate = EndOfDay(EndDate);
                DateTime today_Date = DateTime.Now;
                if (EndDate.Date > today_Date.Date || StartDate.Date > today_Date.Date || EndDate.Date < StartDate.Date)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_APPROPRIATE_DATES"), "");
                    return;
                }
                if (string.IsNullOrEmpty(SelectedPath))
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_FILE_PATH"), "");
                    return;
                }

                if (StartDate.Date <= EndDate.Date)
                {
                    // Probes write access by creating and deleting a temporary file; a missing
                    // folder also fails here.
                    if (!HasWritePermissionOnDir(SelectedPath))
                    {
                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));
                        return;
                    }



                    // One row per visit in the widened range. The same list later drives the
                    // background copy.
                    PatientVisitDataList = repo.GetPatientAndVisitDetailsByDateFilter(StartDate, EndDate);
                    double exportTotalFolderSize = 0;
                    exportPatientList = string.Empty;
                    // Sums only report folders that exist on disk, so rows with missing folders
                    // add nothing to the estimate.
                    foreach (PatientVisitDataExportModel p in PatientVisitDataList)
                    {
                        exportPatientList = exportPatientList + " " + p.PatientID.ToString();
                        if (Directory.Exists(p.ReportLocation))
                        {
                            exportTotalFolderSize = exportTotalFolderSize + FileHelper.GetDirectorySize(new DirectoryInfo(p.ReportLocation));
                        }

                    }
                    // Adds a 10% margin to any nonzero estimate. For example, 500 becomes 550,
                    // while 0 stays 0 and always passes the comparison.
                    if (exportTotalFolderSize > 1)
                    {
                        exportTotalFolderSize = exportTotalFolderSize + (exportTotalFolderSize * 0.1);
                    }
                    // The estimate and the stored free space come from two FileHelper calls, and
                    // they are compared directly. On failure, the path is cleared so the user must
                    // pick a folder again, which also refreshes the free space.
                    if (exportTotalFolderSize > freeSpaceInSelectedDir)
                    {

                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ALERT"), (Localizer.GetText("EXPORT_SPACE_UNAVAILABLE") + "  " + exportTotalFolderSize.ToString()));
                        SelectedPath = "";
                        return;
                    }


                    // An empty result shows a no-data alert instead of starting a task.
                    if (PatientVisitDataList != null && PatientVisitDataList.Count > 0)
                    {
                        ExportProgress = true;
                        exportRes = false;
                        Mouse.OverrideCursor = Cursors.Wait;

                        // exportRes is captured by both lambdas. The background lambda sets it and
                        // the continuation reads it after the first task ends. It stays false if
                        // doReportExport throws.
                        Task.Factory.StartNew(() =>
                        {
                            exportRes = doReportExport();
                        }).ContinueWith(t =>
                        {
                            // The continuation runs on the synchronization context captured when
                            // the command ran, so the cursor, the alerts and the audit write
                            // happen on the UI thread. With TaskContinuationOptions.None, it also
                            // runs after a faulted task.
                            ExportProgress = false;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            if (exportRes)
                            {
                                // The audit entry is written only after a fully successful copy.
                                UpdateAuditLog("PatientVisit", "ReportExport");
                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("DATA_EXPORTED_SUCCESSFULLY"), "Icons/Transparent/register.png");
                            }
                            else
                                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));


                        }, System.Threading.CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("NO_DATA_FOUND"), "Icons/Transparent/register.png");
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("START_DATE_SHOULD_BE_LESS_THAN_ENDDATE"), "");
                }
            }
            catch (Exception ex)
            {
                // Catches only the synchronous part. Background failures surface through
                // exportRes, and this resets the progress flag and cursor if the repository or a
                // size scan throws first.
                Logger.LogError("Exception during Export Patient details.", ex);
                ExportProgress = false;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Writes patient and visit JSON files and images for each matching visit. Before doing so,
        /// it asks for confirmation when the destination already holds anything, and sizes the
        /// visit folders for the space check.
        /// </summary>
        private void ExportPatientDetails()
        {
            try
            {
                bool exportRes;

                StartDate = StartOfDay(StartDate);
                EndDate = EndOfDay(EndDate);
                DateTime today_Date = DateTime.Now;
                if (EndDate.Date > today_Date.Date || StartDate.Date > today_Date.Date || EndDate.Date < StartDate.Date)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_APPROPRIATE_DATES"), "");
                    return;
                }
                if (string.IsNullOrEmpty(SelectedPath))
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_FILE_PATH"), "");
                    return;
                }

                if (StartDate.Date <= EndDate.Date)
                {
                    // write permission validation on selected path
                    if (!HasWritePermissionOnDir(SelectedPath))
                    {
                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));
                        return;
                    }

                    bool existingFiles;
                    try
                    {
                        // Scans all subfolders for any file. If a subfolder denies access, it
                        // falls back to checking whether the top level holds any file or folder at
                        // all.
                        existingFiles = Directory.GetFiles(SelectedPath, "*.*", SearchOption.AllDirectories).Length != 0;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        existingFiles = Directory.EnumerateFileSystemEntries(SelectedPath).Any();
                    }
                    if (existingFiles)
                    {
                        // Declining the overwrite prompt cancels the export before any rows are
                        // loaded.
                        if (DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("FILE_ALREADY_EXISTS"), "Yes", "No") != (int)CustomDialogResult.OkOrYes)
                            return;
                    }

                    PatientVisitDataList = repo.GetPatientAndVisitDetailsByDateFilter(StartDate, EndDate);
                    double exportTotalFolderSize = 0;
                    exportPatientList = string.Empty;
                    foreach (PatientVisitDataExportModel p in PatientVisitDataList)
                    {
                        exportPatientList = exportPatientList + " " + p.PatientID.ToString();
                        // Estimates from each visit's own folder, whereas the report export sizes
                        // ReportLocation.
                        if (Directory.Exists(p.VisitLocation))
                        {
                            exportTotalFolderSize = exportTotalFolderSize + FileHelper.GetDirectorySize(new DirectoryInfo(p.VisitLocation));
                        }

                    }
                    if (exportTotalFolderSize > 1)
                    {
                        exportTotalFolderSize = exportTotalFolderSize + (exportTotalFolderSize * 0.1);
                    }
                    if (exportTotalFolderSize > freeSpaceInSelectedDir)
                    {

                        DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("ALERT"), (Localizer.GetText("EXPORT_SPACE_UNAVAILABLE") + "  " + exportTotalFolderSize.ToString()));
                        SelectedPath = "";
                        return;
                    }


                    if (PatientVisitDataList != null && PatientVisitDataList.Count > 0)
                    {
                        ExportProgress = true;
                        exportRes = false;
                        Mouse.OverrideCursor = Cursors.Wait;

                        Task.Factory.StartNew(() =>
                        {
                            exportRes = doExport();
                        }).ContinueWith(t =>
                        {
                            ExportProgress = false;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            if (exportRes)
                            {
                                // The audit column records whether the exported images carried the
                                // patient text overlay.
                                string clmName = (ExportWithDemographics == true) ? "PatientExportWithDemographics" : "PatientExport";

                                UpdateAuditLog("PatientVisit", clmName);
                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("DATA_EXPORTED_SUCCESSFULLY"), "Icons/Transparent/register.png");
                            }
                            else
                                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));


                        }, System.Threading.CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

                    }
                    else
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("NO_DATA_FOUND"), "Icons/Transparent/register.png");
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("START_DATE_SHOULD_BE_LESS_THAN_ENDDATE"), "");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception during Export Patient details.", ex);
                ExportProgress = false;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Records one export in the audit trail. The primary key holds the patient ID list,
        /// NewValue holds the destination path and OldValue holds the range as "yyyyMMdd To
        /// yyyyMMdd".
        /// </summary>
        private void UpdateAuditLog(string tblName, string clnName)
        {
            AuditTrailModel auditlogModel = new AuditTrailModel()
            {
                TableName = tblName,
                PrimaryKey = exportPatientList,
                ColumnName = clnName,
                NewValue = SelectedPath,
                OldValue = StartDate.ToString("yyyyMMdd") + " To " + EndDate.ToString("yyyyMMdd"),
                Date = DateTime.Now
            };
            // A new repository is created on each call, rather than resolved like the ones in the
            // constructor.
            var settingRepo = new SettingsRepository();
            settingRepo.AddAuditLogs(auditlogModel);
        }

        /// <summary>
        /// Copies report folders row by row into the same patient and visit folder layout as
        /// doExport. Rows without a ReportLocation are skipped. It returns true only if every row
        /// copied.
        /// </summary>
        private bool doReportExport()
        {
            foreach (PatientVisitDataExportModel p in PatientVisitDataList)
            {
                try
                {
                    if (string.IsNullOrEmpty(p.ReportLocation)) continue;

                    // The patient folder is named FullName_MRN under the destination. Each visit
                    // gets a subfolder named by its visit time as yyyyMMddHHmmss.
                    _PatientDirectoryPath = SelectedPath
                        + Path.DirectorySeparatorChar.ToString()
                        + p.FullName + "_" + p.MRN;

                    _VisitDirectoryPath = _PatientDirectoryPath + Path.DirectorySeparatorChar.ToString() + p.VisitDate.ToString("yyyyMMddHHmmss");

                    // CreateDirectory also creates the missing patient folder above the visit
                    // folder.
                    if (!Directory.Exists(_VisitDirectoryPath))
                    {
                        Directory.CreateDirectory(_VisitDirectoryPath);
                    }



                    string _ReportDirectoryPath = _VisitDirectoryPath + Path.DirectorySeparatorChar.ToString() + "Report" + Path.DirectorySeparatorChar.ToString();

                    if (!string.IsNullOrEmpty(p.ReportLocation))
                        ContentFormater.CopyFolder(p.ReportLocation, _ReportDirectoryPath, true);

                }
                catch (Exception ex)
                {
                    // The first failing row stops the loop with false; folders already copied for
                    // earlier rows stay in place.
                    Logger.LogError("Exception during Report Export Patient details.", ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For each visit row, writes PatientData.txt in the patient folder and VisitData.txt in
        /// the visit folder. It then exports the visit's images, its Report folder and its RAW
        /// bitmaps. It stops at the first row that throws.
        /// </summary>
        private bool doExport()
        {
            foreach (PatientVisitDataExportModel p in PatientVisitDataList)
            {
                try
                {
                    // The image counter restarts for every visit, so numbering in each Images
                    // folder begins at 1.
                    int nImage = 1;
                    _PatientDirectoryPath = SelectedPath + @"\" + p.FullName + "_" + p.MRN;
                    if (!Directory.Exists(_PatientDirectoryPath))
                    {
                        Directory.CreateDirectory(_PatientDirectoryPath);
                    }
                    // File.CreateText overwrites, so a patient with several visits gets
                    // PatientData.txt rewritten once per visit row.
                    string _PatientDataFilePath = _PatientDirectoryPath + @"\PatientData.txt";

                    _VisitDirectoryPath = _PatientDirectoryPath + @"\" + p.VisitDate.ToString("yyyyMMddHHmmss");
                    if (!Directory.Exists(_VisitDirectoryPath))
                    {
                        Directory.CreateDirectory(_VisitDirectoryPath);
                    }
                    string _VisitDataFilePath = _VisitDirectoryPath + @"\VisitData.txt";
                    // The writers receive the whole list and select the first row matching the
                    // given patient or visit ID.
                    WritePatientData(_PatientDataFilePath, PatientVisitDataList, p.PatientID);
                    WriteVisitData(_VisitDataFilePath, PatientVisitDataList, p.VisitID);
                    List<ImageDetails> _imagesInVisit = repo.GetImagePath(p.VisitID);

                    if (_imagesInVisit != null && _imagesInVisit.Count > 0)
                    {
                        string _ImagesDirectoryPath = _VisitDirectoryPath + @"\Images\";



                        if (!Directory.Exists(_ImagesDirectoryPath))
                        {
                            Directory.CreateDirectory(_ImagesDirectoryPath);
                        }
                        // The Report and RAW source folders are both derived from the folder of
                        // the first image in the list only.
                        var c = Path.GetDirectoryName(_imagesInVisit.Select(m => m.ImageName).FirstOrDefault());


                        var importRawDir = Path.GetDirectoryName(_imagesInVisit.Select(m => m.ImageName).FirstOrDefault()) + Path.DirectorySeparatorChar + "RAW";
                        string exportRawDir = _ImagesDirectoryPath + @"RAW";

                        string reportPath = _VisitDirectoryPath + @"\Report\";
                        // Copies the Report folder that sits beside the images into the visit's
                        // Report folder, overwriting existing files.
                        ContentFormater.CopyFolder(c + @"\Report", reportPath, true);

                        foreach (ImageDetails imgPat in _imagesInVisit)
                        {
                            if (imgPat.IsVideo == false)
                            {
                                // A missing source file is skipped without advancing the counter,
                                // so later images take its number.
                                if (!File.Exists(imgPat.ImageName)) continue;
                                string imageName = ImageUtil.CreateImageName(p.VisitLocation, imgPat.OperatingMode, imgPat.Imagefocus, imgPat.Laterality, nImage);

                                // An image is written, and the counter advances, only when no file
                                // named exactly imageName already exists in the Images folder.
                                if (!File.Exists(_ImagesDirectoryPath + imageName))
                                {
                                    // With the overlay, four white lines are drawn: patient name,
                                    // MRN, visit date and laterality. Their layout depends on
                                    // ImageBuffers.PlayerType.
                                    if (ExportWithDemographics)
                                    {
                                        // The defaults are a 25-point font with the first two
                                        // lines at the top left, 50 pixels apart.
                                        int fontSize = 25;
                                        PointF firstLineLocation = new PointF(1f, 10f);
                                        PointF secondLineLocation = new PointF(1f, 60f);
                                        PointF thirdLineLocation;
                                        PointF fourthLineLocation;

                                        string textLineOne = p.FirstName + " " + p.LastName;
                                        string textLineTwo = "MRN: " + p.MRN;
                                        string textLineThree = "Date: " + p.VisitDate.ToString();

                                        // For the first two player types, the date and laterality
                                        // go to the top right at x=2488, level with the first two
                                        // lines.
                                        if (ImageBuffers.PlayerType == Products.Trinethra8 || ImageBuffers.PlayerType == Products.Trinethra3)
                                        {
                                            thirdLineLocation = new PointF(2488f, 10f);
                                            fourthLineLocation = new PointF(2488f, 60f);
                                            _ = new PointF(2488f, 120f);
                                        }
                                        else if (ImageBuffers.PlayerType == Products.TrinethraHD)
                                        {
                                            // For this player type, the font is doubled, and all
                                            // four lines stack down the left edge 80 pixels apart.
                                            fontSize = 50;
                                            firstLineLocation = new PointF(1f, 10f);
                                            secondLineLocation = new PointF(1f, 90f);
                                            thirdLineLocation = new PointF(1f, 170f);
                                            fourthLineLocation = new PointF(1f, 250f);
                                            _ = new PointF(1f, 330f);
                                        }
                                        else
                                        {
                                            // For any other player type, all four lines stack down
                                            // the left edge, at y values of 10, 60, 120 and 180.
                                            thirdLineLocation = new PointF(1f, 120f);
                                            fourthLineLocation = new PointF(1f, 180f);
                                        }

                                        string textLineFour = imgPat.Laterality;

                                        // The using blocks dispose the bitmap, graphics and font
                                        // in turn. Disposing the bitmap releases the file that
                                        // Bitmap.FromFile holds open.
                                        using (Bitmap image = (Bitmap)Bitmap.FromFile(imgPat.ImageName))
                                        {
                                        using (var graphics = Graphics.FromImage(image))
                                        {
                                            using (var font = new Font("arial", fontSize, System.Drawing.FontStyle.Regular))
                                            {
                                                graphics.DrawString(textLineOne, font, Brushes.White, firstLineLocation);
                                                graphics.DrawString(textLineTwo, font, Brushes.White, secondLineLocation);
                                                graphics.DrawString(textLineThree, font, Brushes.White, thirdLineLocation);
                                                graphics.DrawString(textLineFour, font, Brushes.White, fourthLineLocation);
                                            }
                                        }
                                        // The stamped copy is saved under imageName with ".jpeg"
                                        // appended.
                                        image.Save(_ImagesDirectoryPath + imageName + ".jpeg");
                                        }
                                    }
                                    else
                                    {
                                        // Without the overlay, the source file is copied under the
                                        // generated name with its own extension, replacing any
                                        // existing copy.
                                        FileInfo fileInfo = new FileInfo(imgPat.ImageName);
                                        fileInfo.CopyTo($"{_ImagesDirectoryPath}{imageName}{fileInfo.Extension}", true);
                                    }
                                    nImage++;
                                }
                            }
                        }

                        // RAW bitmaps are numbered from 1 again, independently of the image loop
                        // above.
                        nImage = 1;//reset count

                        // RAW export runs only if the first image's folder has a RAW subfolder.
                        if (Directory.Exists(importRawDir))
                        {
                            if (!Directory.Exists(exportRawDir))
                            {
                                Directory.CreateDirectory(exportRawDir);
                            }

                            foreach (ImageDetails importImgPat in _imagesInVisit)
                            {
                                if (importImgPat.IsVideo == false)
                                {
                                    // The RAW file is expected to share the image's base name with
                                    // a .bmp extension. For example, "photo.png" maps to
                                    // "RAW\photo.bmp".
                                    var importRawImage = $"{importRawDir}{Path.DirectorySeparatorChar}{Path.GetFileNameWithoutExtension(importImgPat.ImageName)}.bmp";

                                    if (File.Exists(importRawImage))
                                    {
                                        string imageExpName = ImageUtil.CreateImageName(p.VisitLocation, importImgPat.OperatingMode, importImgPat.Imagefocus, importImgPat.Laterality, nImage);
                                        var exportRawImage = $"{exportRawDir}{Path.DirectorySeparatorChar}{imageExpName}.bmp";
                                        File.Copy(importRawImage, exportRawImage, true);
                                    }
                                    // This counter advances for every non-video image, whether or
                                    // not its RAW file exists, so a RAW name follows the image's
                                    // position in the list.
                                    nImage++;
                                }

                            }
                        }



                    }
                }
                catch (Exception ex)
                {
                    // A failure on any row logs the error and returns false at once; rows already
                    // exported remain on disk.
                    Logger.LogError("Exception during Export Patient details.", ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only if a randomly named file can be created in an existing folder. A
        /// missing folder, denied access or any other error returns false.
        /// </summary>
        private static bool HasWritePermissionOnDir(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    return false;          // path does not exist

                string testFile = Path.Combine(path, Path.GetRandomFileName());
                // A buffer size of 1 creates an empty file. Disposing the stream closes its handle
                // before the delete.
                using (File.Create(testFile, 1)) { }

                // A failed cleanup is only logged and still counts as writable, since the create
                // succeeded.
                try { File.Delete(testFile); }
                catch (Exception delEx) { Logger.LogWarning("Temp file cleanup failed", delEx); }

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;          // no permission
            }
            catch (Exception ex)
            {
                Logger.LogError("HasWritePermissionOnDir access error", ex);
                return false;          // treat as no access on any error
            }
        }

        /// <summary>
        /// Loads the rows for the widened range into PatientVisitList for the on-screen list.
        /// Unlike the exports, it needs no destination path.
        /// </summary>
        private void ShowPatientDetails()
        {
            try
            {
                StartDate = StartOfDay(StartDate);
                EndDate = EndOfDay(EndDate);
                DateTime today_Date = DateTime.Now;
                if (EndDate.Date > today_Date.Date || StartDate.Date > today_Date.Date || EndDate.Date < StartDate.Date)
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_APPROPRIATE_DATES"), "");
                    return;
                }

                // Because of the widening, even a single-day range passes. For example, start
                // 00:00:00.000 is less than end 23:59:59.999 on the same day.
                if (StartDate < EndDate)
                {
                    PatientVisitList = repo.GetPatientAndVisitDetailsByDateFilter(StartDate, EndDate);
                    if (PatientVisitList == null || PatientVisitList.Count == 0)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_PATIENT_DETAILS"), Localizer.GetText("NO_DATA_FOUND"), "Icons/Transparent/register.png");
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("START_DATE_SHOULD_BE_LESS_THAN_ENDDATE"), "");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception during Showing Patient details.", ex);
            }
        }
        /// <summary>
        /// Cancelling the dialog leaves the previous path, root and free space unchanged.
        /// </summary>
        private void ExecuteOpenFileDialog()
        {
            using (FolderBrowserDialog folder = new FolderBrowserDialog())
            {
                if (folder.ShowDialog() == DialogResult.OK)
                {
                    SelectedPath = folder.SelectedPath.ToString();
                    // The root of "D:\Exports\Jan" is "D:\"; free space is read for that drive
                    // root.
                    selectedDir = Path.GetPathRoot(SelectedPath);
                    freeSpaceInSelectedDir = FileHelper.GetTotalFreeSpace(selectedDir);
                }
            }
        }
        /// <summary>
        /// Returns age in years, or in weeks when the age in years is 0. The unit goes into caption
        /// for WritePatientData. A null date returns 0 and leaves caption empty.
        /// </summary>
        private int DOB(DateTime? dob_dt)
        {
            caption = "";

            if (dob_dt != null)
            {
                int dob_age = Conversions.CalculateAge(dob_dt.Value);
                // A patient under one year old gets a week count instead of 0 years.
                if (dob_age == 0)
                {
                    caption = "weeks";
                    return Conversions.CalculateDobToWeeks(dob_dt);
                }

                caption = "Years";
                return dob_age;
            }
            else
                return 0; //means no data found
        }

        /// <summary>
        /// Writes one patient's fields as indented JSON, taken from the first row matching
        /// PatientId. If no row matches, the file contains null.
        /// </summary>
        private void WritePatientData(string FilePath, List<PatientVisitDataExportModel> PatientVisitDataList, int PatientId)
        {
            // write string to file
            if (ApplicationData.ProductCode != "NHD")
            {
                // For any product code other than "NHD", only identity, contact and address fields
                // are written. Null strings become empty.
                using (StreamWriter sw = File.CreateText(FilePath))
                {
                    // Serialize to JSON
                    string pInfo = JsonConvert.SerializeObject(PatientVisitDataList.Where(t => t.PatientID == PatientId).Select(t => new
                    {
                        MRN = t.MRN ?? string.Empty,
                        FirstName = t.FirstName ?? string.Empty,
                        LastName = t.LastName ?? string.Empty,
                        Gender = t.Gender ?? string.Empty,
                        DOB = t.DateOfBirth != null ? t.DateOfBirth.Value.ToString() : "",
                        Email = t.Email ?? string.Empty,
                        Mobile = t.Mobile ?? string.Empty,
                        Phone = t.Phone ?? string.Empty,
                        City = t.City ?? string.Empty,
                        State = t.State ?? string.Empty,
                        Country = t.Country ?? string.Empty,
                        Address1 = t.AddressLine1 ?? string.Empty,
                        Address2 = t.AddressLine2 ?? string.Empty,
                        Zip = t.Zip ?? string.Empty,
                    }).FirstOrDefault(), Formatting.Indented);

                    sw.Write(pInfo);
                }
            }
            else
            {
                // For the "NHD" product code, the file adds age, gestation, weight and clinical
                // fields. Weights are converted from grams to kilograms and shown with a " Kg(s)"
                // suffix.
                using (StreamWriter sw = File.CreateText(FilePath))
                {
                    // Serialize to JSON
                    string pInfo = JsonConvert.SerializeObject(PatientVisitDataList.Where(t => t.PatientID == PatientId).Select(t => new
                    {
                        MRN = t.MRN ?? string.Empty,
                        FirstName = t.FirstName ?? string.Empty,
                        LastName = t.LastName ?? string.Empty,
                        ParentName = t.ParentName ?? string.Empty,
                        Gender = t.Gender ?? string.Empty,
                        Age = DOB(t.DateOfBirth),
                        POG = t.POG ?? string.Empty,
                        BirthWeight = $"{Conversions.ConvertGramsToKG((double)t.BirthWeight)} Kg(s)",
                        CurrentWeight = $"{Conversions.ConvertGramsToKG((double?)t.CurrentWeight)} Kg(s)",
                        DOB = t.DateOfBirth != null ? t.DateOfBirth.Value.ToString() : "",
                        PMA = t.PMA ?? string.Empty,
                        Email = t.Email ?? string.Empty,
                        Mobile = t.Mobile ?? string.Empty,
                        Phone = t.Phone ?? string.Empty,
                        City = t.City ?? string.Empty,
                        State = t.State ?? string.Empty,
                        Country = t.Country ?? string.Empty,
                        Address1 = t.AddressLine1 ?? string.Empty,
                        Address2 = t.AddressLine2 ?? string.Empty,
                        Zip = t.Zip ?? string.Empty,

                        ReferredDoctor = t.ReferredDoctor ?? string.Empty,
                        ReadingDoctor = t.ReadingDoctor ?? string.Empty,
                        Pathology = t.Pathology ?? string.Empty,
                        Classification = t.Classification ?? string.Empty,
                        Operator = t.Operator ?? string.Empty,
                        Location = t.Location ?? string.Empty,

                    }).FirstOrDefault(), Formatting.Indented);

                    // DOB runs inside the projection during serialization, so caption is already
                    // set here. For example, a caption of "weeks" renames the key to "Age(weeks)".
                    pInfo = (string.IsNullOrEmpty(caption)) ? pInfo : pInfo.Replace("\"Age\":", "\"Age(" + caption + ")\":");

                    sw.Write(pInfo);
                }
            }
        }

        /// <summary>
        /// Writes the first row matching VisitID as indented JSON. The visit time is formatted
        /// dd-MM-yyyy HH:mm:ss, null strings become empty and non-string values are serialized as
        /// they are.
        /// </summary>
        private void WriteVisitData(string FilePath, List<PatientVisitDataExportModel> PatientVisitDataList, int VisitID)
        {
            // write string to file
            using (StreamWriter sw = File.CreateText(FilePath))
            {
                // Serialize to JSON
                string pInfo = Newtonsoft.Json.JsonConvert.SerializeObject(PatientVisitDataList.Where(t => t.VisitID == VisitID).Select(t => new
                {
                    VisitDate = t.VisitDate.ToString("dd-MM-yyyy HH:mm:ss"),
                    Complaint = t.Complaint ?? string.Empty,
                    LEyeFindings = t.OSFindings ?? string.Empty,
                    REyeFindings = t.ODFindings ?? string.Empty,
                    Recommendation = t.Recommendation ?? string.Empty,
                    CataractLeftYears = t.CataractLeftYears ?? string.Empty,
                    CataractRightYears = t.CataractRightYears ?? string.Empty,
                    CataractNotes = t.CataractNotes ?? string.Empty,
                    GlaucomaLeftYears = t.GlaucomaLeftYears ?? string.Empty,
                    GlaucomaRightYears = t.GlaucomaRightYears ?? string.Empty,
                    GlaucomaNotes = t.GlaucomaNotes ?? string.Empty,
                    RetinopathyLeftYears = t.RetinopathyLeftYears ?? string.Empty,
                    RetinopathyRightYears = t.RetinopathyRightYears ?? string.Empty,
                    RetinopathyNotes = t.RetinopathyNotes ?? string.Empty,
                    DiabetesYears = t.DiabetesYears ?? string.Empty,
                    DiabetesNotes = t.DiabetesNotes ?? string.Empty,
                    HeartDiseaseYears = t.HeartDiseaseYears ?? string.Empty,
                    HeartDiseaseNotes = t.HeartDiseaseNotes ?? string.Empty,
                    HyperTensionYears = t.HyperTensionYears ?? string.Empty,
                    HyperTensionNotes = t.HyperTensionNotes ?? string.Empty,
                    BpSys = t.BpSys,
                    BpDya = t.BpDya,
                    DefectiveVisonNotes = t.DefectiveVisonNotes ?? string.Empty,
                    DefectiveVisonLeft = t.DefectiveVisonLeft ?? string.Empty,
                    DefectiveVisonRight = t.DefectiveVisonRight ?? string.Empty,
                    HeadacheType = t.HeadacheType,
                    HeadacheNotes = t.HeadacheNotes ?? string.Empty,
                    TraumaNotes = t.TraumaNotes ?? string.Empty,
                    TraumaLeft = t.TraumaLeft ?? string.Empty,
                    TraumaRight = t.TraumaRight ?? string.Empty,
                    LossVisionNotes = t.LossVisionNotes ?? string.Empty,
                    LossVisionLeft = t.LossVisionLeft ?? string.Empty,
                    LossVisionRight = t.LossVisionRight ?? string.Empty,
                    PainNotes = t.PainNotes ?? string.Empty,
                    PainLeft = t.PainLeft ?? string.Empty,
                    PainRight = t.PainRight ?? string.Empty,
                    WateringNotes = t.WateringNotes ?? string.Empty,
                    WateringLeft = t.WateringLeft ?? string.Empty,
                    WateringRight = t.WateringRight ?? string.Empty,
                    DischargeNotes = t.DischargeNotes ?? string.Empty,
                    DischargeLeft = t.DischargeLeft ?? string.Empty,
                    DischargeRight = t.DischargeRight ?? string.Empty,
                    WearingGlasses = t.WearingGlasses,
                    WearingGlassesNotes = t.WearingGlassesNotes ?? string.Empty,
                    OtherOcularSurgery = t.OtherOcularSurgery ?? string.Empty,
                    OtherOcularSurgeryNotes = t.OtherOcularSurgeryNotes ?? string.Empty,
                    IOPLeft = t.IOPLeft ?? string.Empty,
                    IOPRight = t.IOPRight ?? string.Empty,
                    IOPNotes = t.IOPNotes ?? string.Empty,
                    CancerDuration = t.CancerDuration ?? string.Empty,
                    CancerNotes = t.CancerNotes ?? string.Empty,
                    Height = t.Height,
                    weight = t.weight,
                    GlassPrescription = t.GlassPrescription,
                }).FirstOrDefault(), Formatting.Indented);

                // OSFindings is written as LEyeFindings and ODFindings as REyeFindings, matching
                // the usual left-eye and right-eye meaning of OS and OD.
                sw.Write(pInfo);

            }
        }
    }
}
