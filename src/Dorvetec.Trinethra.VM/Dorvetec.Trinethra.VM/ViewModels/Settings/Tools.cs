/*
 * Backs a settings screen that exports the audit trail to a CSV file and backs up the SQL Server
 * database together with an image folder. The constructor loads the saved ToolsSettingsModel
 * through the resolved ISettingsRepository and snapshots it with BeginEdit. The location setters
 * write through into that model, and InTransaction compares it with the snapshot to report unsaved
 * edits until EndEdit persists them or CancelEdit restores the snapshot. ExportLogs and BackupData
 * run from relay commands. Each asks the user for a path and records an audit row via
 * UpdateAuditLog, then writes the CSV or runs BackupDB on a worker task whose continuation reports
 * the result on the caller's context.
 */
namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using Data;
    using Dorvetec.Trinethra.Base;
    using Dorvetec.Trinethra.Com;
    using Dorvetec.Trinethra.Loging;
    using Dorvetec.Trinethra.Repositories;
    using Dorvetec.Trinethra.Repositories.Db;
    using Dorvetec.Trinethra.Resources;
    using Dorvetec.Trinethra.Resources.UiElements;
    using Dorvetec.Trinethra.Util;
    using Microsoft.SqlServer.Management.Common;
    using Microsoft.SqlServer.Management.Smo;
    using Microsoft.Win32;
    using Microsoft.Data.SqlClient;
    using System.IO;
    using System.IO.Compression;
    using Dorvetec.Trinethra.Validation;
    public class Tools : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and used to load and save the tools settings and to
        /// read the audit trail.
        /// </summary>
        private readonly ISettingsRepository repo;
        /// <summary>
        /// Snapshot written by BeginEdit and EndEdit; InTransaction compares against it and
        /// CancelEdit restores a clone of it. While it is null, InTransaction's comparison throws
        /// inside its try and returns false.
        /// </summary>
        private ToolsSettingsModel oldToolsSettings = null;
        private string _exportLogLocation;
        private string _backupLocation;
        private bool backupProgress;
        private List<AuditTrailModel> _AuditList;
        private bool popupOpen;
        private bool backupFeatureEnabled;
        private bool teleMedicineEnabled;
        private bool remoteAccessEnabled;
        private string backupStatus;

        public Tools()
        {
            this.BackupStatus = Localizer.GetText("BACKUP_STATUS");
            // ToolsSettings is assigned before the two location setters run because those setters
            // write into ToolsSettings; the null-coalescing fallback gives them an empty model
            // when nothing is saved.
            this.repo = Resolver.Resolve<ISettingsRepository>();
            this.ExportLogCommand = new RelayCommand(this.ExportLogs);
            this.BackupCommand = new RelayCommand(this.BackupData);
            this.ToolsSettings = this.repo.GetSavedToolsConfigurtion() ?? new ToolsSettingsModel();
            if (this.ToolsSettings != null)
            {
                this.BackupLocation = this.ToolsSettings.BackupLocation;
                this.ExportLogLocation = this.ToolsSettings.AuditRecordingsLocation;
            }

            // The snapshot is taken last so it already holds the loaded locations, which leaves
            // InTransaction false right after construction.
            this.BeginEdit();
        }

        public List<AuditTrailModel> AuditList
        {
            get { return this._AuditList; }
            set
            {
                this._AuditList = value;
                this.OnPropertyChanged("AuditList");
            }
        }

        public bool PopupOpen
        {
            get
            {
                return this.popupOpen;
            }

            set
            {
                this.popupOpen = value;
                this.OnPropertyChanged("PopupOpen");
            }
        }

        /// <summary>
        /// These three flags only store a value and raise no PropertyChanged, so bound controls see
        /// a change only when they read the property again.
        /// </summary>
        public bool BackupFeatureEnabled
        {
            get
            {
                return this.backupFeatureEnabled;
            }

            set
            {
                this.backupFeatureEnabled = value;
            }
        }

        public bool TeleMedicineEnabled
        {
            get
            {
                return this.teleMedicineEnabled;
            }

            set
            {
                this.teleMedicineEnabled = value;
            }
        }

        public bool RemoteAccessEnabled
        {
            get
            {
                return this.remoteAccessEnabled;
            }

            set
            {
                this.remoteAccessEnabled = value;
            }
        }

        public string ExportLogLocation
        {
            get { return this._exportLogLocation; }
            set
            {
                this._exportLogLocation = value;
                if (this._exportLogLocation == null)
                {
                    this._exportLogLocation = string.Empty;
                }

                // The model receives the raw value, so a null stays null there while the backing
                // field holds an empty string; InTransaction treats a null or empty location as
                // unchanged.
                this.ToolsSettings.AuditRecordingsLocation = value;
                this.OnPropertyChanged("ExportLogLocation");
            }
        }

        public string BackupStatus
        {
            get
            {
                return this.backupStatus;
            }

            set
            {
                this.backupStatus = value;
                this.OnPropertyChanged("BackupStatus");
            }
        }

        /// <summary>
        /// Set to true by the backup worker thread when it starts and back to false by the
        /// continuation on the calling context.
        /// </summary>
        public bool BackupProgress
        {
            get
            {
                return this.backupProgress;
            }

            set
            {
                this.backupProgress = value;
                this.OnPropertyChanged("BackupProgress");
            }
        }

        public string BackupLocation
        {
            get { return this._backupLocation; }
            set
            {
                this._backupLocation = value;
                if (this._backupLocation == null)
                {
                    this._backupLocation = string.Empty;
                }

                // Like ExportLogLocation, this writes the raw value into the model, so
                // BackupData's direct model assignment followed by this setter stores the same
                // path twice.
                this.ToolsSettings.BackupLocation = value;
                this.OnPropertyChanged("BackupLocation");
            }
        }

        public ToolsSettingsModel ToolsSettings
        {
            get { return this._toolsSettings; }

            set
            {
                this._toolsSettings = value;
                this.OnPropertyChanged("ToolsSettings");
            }
        }

        public string SelectedLocal
        {
            get { return this._selectedLocal; }

            set
            {
                this._selectedLocal = value;
                this.OnPropertyChanged("SelectedLocal");
            }
        }

        /// <summary>
        /// Created on first read and reused after that; a Tools built with new is a separate object
        /// with its own repository and snapshot.
        /// </summary>
        public static Tools Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Tools();
                }

                return _instance;
            }
        }

        public ObservableCollection<string> MachineList
        {
            get { return this._machineList; }
            set
            {
                this._machineList = value;
                this.OnPropertyChanged("MachineList");
            }
        }

        public RelayCommand ExportLogCommand { get; set; }
        public RelayCommand BackupCommand { get; set; }



        private string _selectedLocal;
        private ToolsSettingsModel _toolsSettings;
        private static Tools _instance;
        /// <summary>
        /// The machine list
        /// </summary>
        private ObservableCollection<string> _machineList;

        private void ExportLogs()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";

            // A cancelled dialog leaves everything unchanged. The chosen file becomes
            // ExportLogLocation, which also changes AuditRecordingsLocation and so counts as an
            // edit in InTransaction.
            if (saveFileDialog.ShowDialog() == true)
            {
                this.ExportLogLocation = saveFileDialog.FileName;
                // The audit row is added before the trail is read, so the export's own entry can
                // appear in the exported file.
                this.UpdateAuditLog("AuditTrail", "ExportAuditLogs", saveFileDialog.FileName);
                this.ExportAuditDetails();
            }
        }

        /// <summary>
        /// Shown in audit rows only until UpdateAuditLog first replaces it with the two version
        /// parts from ImageUtil.
        /// </summary>
        private string swVersion = "1.0.0.0";

        /// <summary>
        /// Builds one audit row with the location in NewValue, the software version text in
        /// OldValue and PrimaryKey fixed at "0". It writes through a new SettingsRepository instead
        /// of repo, and any failure is logged and swallowed so export and backup carry on.
        /// </summary>
        private void UpdateAuditLog(string tblName, string clnName, string location)
        {
            try
            {
                Tuple<string, string> versionInf = ImageUtil.GetVersionNumber();
                // For example, parts "3" and "12" give "3.12", and OldValue becomes
                // "SoftwareVersion: 3.12".
                this.swVersion = versionInf.Item1 + "." + versionInf.Item2;
                var exportLog = new AuditTrailModel()
                {
                    TableName = tblName,
                    PrimaryKey = "0",
                    ColumnName = clnName,
                    NewValue = location,
                    OldValue = "SoftwareVersion: " + swVersion,
                    Date = DateTime.Now,
                };

                SettingsRepository settingsRepository = new SettingsRepository();
                settingsRepository.AddAuditLogs(exportLog);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating audit logs", ex);
            }
        }

        private void ExportAuditDetails()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ExportLogLocation))
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PLEASE_SELECT_FILE_PATH"), string.Empty);
                    return;
                }

                // The result goes through the AuditList setter so bindings refresh; a null or
                // empty list writes no file and shows the NO_DATA_FOUND alert.
                this.AuditList = this.repo.GetSavedAuditTrail();
                if (this.AuditList != null && this.AuditList.Count > 0)
                {
                    // StreamWriter opened with a path creates the file or overwrites an existing
                    // one.
                    using (StreamWriter csvWriter = new StreamWriter(this.ExportLogLocation))
                    {
                        // The format string starts at index 1, so its first argument is never
                        // printed and every line has seven columns beginning with Primary Key.
                        string header = string.Format("{1},{2},{3},{4},{5},{6},{7}", " ", "Primary Key", "Column Name", "Data Table Model Name", "New value", "Old Value", "Date Updated", "Updated By");
                        csvWriter.WriteLine(header);

                        foreach (AuditTrailModel item in this.AuditList)
                        {
                            // The last column, under "Updated By", is filled from Action. Date
                            // becomes text through Convert.ToString, so its format follows the
                            // current culture.
                            string data = string.Format("{1},{2},{3},{4},{5},{6},{7}", string.Empty, EscapeCsv(item.PrimaryKey), EscapeCsv(item.ColumnName), EscapeCsv(item.TableName), EscapeCsv(item.NewValue), EscapeCsv(item.OldValue), EscapeCsv(item.Date), EscapeCsv(item.Action));
                            csvWriter.WriteLine(data);
                        }
                    }

                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_AUDIT_DETAILS"), Localizer.GetText("DATA_EXPORTED_SUCCESSFULLY"), "Icons/Transparent/register.png");
                }
                else
                {
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("EXPORT_AUDIT_DETAILS"), Localizer.GetText("NO_DATA_FOUND"), "Icons/Transparent/register.png");
                }
            }
            catch (Exception ex)
            {
                // Failures such as a locked target file are only logged, and no alert is shown.
                Logger.LogError("Exception during Export Audit details.", ex);
            }
        }

        /// <summary>
        /// Quotes a field only when it holds a comma, quote or line break, and doubles inner
        /// quotes: say "hi", ok becomes "say ""hi"", ok". A null value gives an empty string.
        /// </summary>
        private static string EscapeCsv(object value)
        {
            var text = Convert.ToString(value) ?? string.Empty;
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return text;
            }

            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Asks for a folder, checks write access, creates the backup subfolder and then backs up
        /// on a worker task. The wait cursor, progress flag and result window are restored in a
        /// continuation.
        /// </summary>
        private void BackupData()
        {
            string backupmessage = string.Empty;
            using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.ToolsSettings.BackupLocation = folderDialog.SelectedPath.ToString();
                    this.BackupLocation = folderDialog.SelectedPath.ToString();
                    if (!string.IsNullOrEmpty(this.BackupLocation))
                    {
                        // This check runs before anything is created on disk, and a false result
                        // ends the method with the access-denied window.
                        if (!Tools.HasWritePermissionOnDir(this.BackupLocation))
                        {
                            DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED"));
                            return;
                        }

                        backupmessage = "Back up in progress";
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), backupmessage, string.Empty);
                        // The database file and the images go into a fixed subfolder of the chosen
                        // location, which is created if absent.
                        string backUpFolderPath = this.BackupLocation + Path.DirectorySeparatorChar + "Pellavel_BackUp";

                        if (!Directory.Exists(backUpFolderPath))
                        {
                            Directory.CreateDirectory(backUpFolderPath);
                        }

                        // The wait cursor is set here on the calling thread and reset to the arrow
                        // in the continuation.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            this.BackupProgress = true;
                            // The database name comes from the "Initial Catalog" key of the
                            // decrypted connection string; BackupDB reads that same string again
                            // to connect.
                            var connectionString = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = GetConnectionString() };
                            var database = connectionString["Initial Catalog"] as string;
                            // backupmessage is captured by both lambdas: the worker stores
                            // BackupDB's result, and the continuation, which starts after the
                            // worker ends, shows it.
                            backupmessage = BackupDB(backUpFolderPath, database);
                        }).ContinueWith(t =>
                        {
                            // With TaskContinuationOptions.None this runs whether the worker
                            // completed or faulted. FromCurrentSynchronizationContext schedules it
                            // on the caller's context, so BackupData has to be called where a
                            // synchronization context exists or that call throws.
                            this.UpdateAuditLog("PatientData", "BackUp", this.BackupLocation);
                            this.BackupProgress = false;

                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("MESSAGE"), backupmessage);
                        }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.None, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
        }

        /// <summary>
        /// Reads explicit and inherited ACL rules as NTAccount names and walks them in the returned
        /// order. The first rule that grants WriteData to an account the current user IsInRole
        /// decides the result: Allow gives true, Deny gives false. No matching rule, or any
        /// exception, gives false.
        /// </summary>
        private static bool HasWritePermissionOnDir(string path)
        {
            try
            {
                var di = new System.IO.DirectoryInfo(path);

                // Get a ACL for the current directory
                var security = di.GetAccessControl();

                // Get the collection of authorization rules that apply to the current directory
                System.Security.AccessControl.AuthorizationRuleCollection acl = security.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));

                var currentUser = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                foreach (System.Security.AccessControl.AuthorizationRule rule in acl)
                {
                    if (rule is System.Security.AccessControl.FileSystemAccessRule fsAccessRule && (fsAccessRule.FileSystemRights & System.Security.AccessControl.FileSystemRights.WriteData) != 0)
                    {
                        var ntAccount = rule.IdentityReference as System.Security.Principal.NTAccount;
                        if (ntAccount == null)
                        {
                            // Rules whose identity is not an NTAccount are skipped.
                            continue;
                        }

                        if (currentUser.IsInRole(ntAccount.Value))
                        {
                            return fsAccessRule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow;
                        }

                        // Console output only; the loop goes on to the next rule.
                        Console.WriteLine("Current user is not in role of {0}, does not have full access", ntAccount.Value);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Failed to access the folder, might because of no permission
                Logger.LogError("HasWritePermissionOnDir access error", ex);

                return false;
            }
        }

        /// <summary>
        /// backupDestinationFilePath is a folder, and the .bak file inside it is named after
        /// DBName. The result is a message for the user rather than an exception.
        /// </summary>
        public static string BackupDB(string backupDestinationFilePath, string DBName)
        {
            try
            {
                var directoryPath = Path.GetDirectoryName(backupDestinationFilePath);

                // initiaize backup object to backup DB
                var backup = new Microsoft.SqlServer.Management.Smo.Backup
                {
                    Action = Microsoft.SqlServer.Management.Smo.BackupActionType.Database,
                    BackupSetDescription = "BackupDataBase description",
                    BackupSetName = "Backup",
                    Database = DBName
                };

                // Device type must be File
                BackupDeviceItem deviceItem = new BackupDeviceItem(backupDestinationFilePath + "\\" + DBName + ".bak", DeviceType.File);
                // Initialize true overwrites any backup sets already in that .bak file, and
                // Checksum asks SQL Server to verify page checksums while writing.
                backup.Devices.Add(deviceItem);

                // connect to the sql server
                Microsoft.SqlServer.Management.Common.ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(new SqlConnection(GetConnectionString()));
                var smosvr = new Server(serverConnection);

                // take back up of the DB
                backup.Initialize = true;
                backup.Checksum = true;
                backup.ContinueAfterError = true;
                backup.LogTruncation = BackupTruncateLogType.TruncateOnly;
                // SqlBackup runs synchronously. The .bak path is used by the SQL Server instance
                // that performs the backup, so it is resolved on that server's machine.
                backup.SqlBackup(smosvr);

                var directoryToImages = ImageUtil.GetImagePath(ApplicationData.ProductCode);

                // The success text is returned only when the image path is non-empty and xcopy
                // finishes. An empty path returns the failure text even though the .bak has
                // already been written.
                if (!string.IsNullOrEmpty(directoryToImages))
                {
                    // Throws if xcopy exits with a code above 1; the catch below then turns that
                    // into a failure message.
                    Tools.ProcessXcopy(directoryToImages, backupDestinationFilePath);
                    return "Backup operation succeeded";
                }

                Logger.LogInfo("Backup failed to copy Images. Please check the configured Data path", null);
                return "Backup failed to copy Images. Please check the configured Data path";
            }
            catch (Exception ex)
            {
                int code = ex.HResult;
                Logger.LogError("Error during DB backup", ex);
                // Only an inner exception whose text contains "Access is denied" triggers the
                // folder removal and the access-denied message; every other error returns
                // BACKUP_FAILED.
                if (ex.InnerException != null && ex.InnerException.ToString().Contains("Access is denied"))
                {
                    if (Directory.Exists(backupDestinationFilePath))
                    {
                        // getPathFordeletion can widen the deletion to the parent folder when that
                        // folder was created moments ago.
                        Directory.Delete(Tools.getPathFordeletion(backupDestinationFilePath), true);
                    }

                    return Localizer.GetText("BACKUP_FAILED_ACCESS_DENIED");
                }

                return Localizer.GetText("BACKUP_FAILED");
            }
        }

        /// <summary>
        /// Returns the parent when it was created at most about two minutes ago, otherwise the path
        /// itself. For D:\Out\Sub, the parent is D:\Out. An age of 2.9 minutes truncates to 2 and
        /// returns D:\Out, while 3.0 minutes returns D:\Out\Sub.
        /// </summary>
        private static string getPathFordeletion(string path)
        {
            var pathWithoutBackslash = path.TrimEnd('\\');
            var index = pathWithoutBackslash.LastIndexOf('\\');
            var parentPath = path.Substring(0, index);
            var dateCreated = Directory.GetCreationTime(parentPath);
            var thresShold = DateTime.Now.Subtract(dateCreated).TotalMinutes;
            if ((int)thresShold <= 2)
            {
                return parentPath;
            }

            return path;
        }

        private static string GetConnectionString()
        {
            // The named entry is looked up in the configuration; a missing entry yields null and a
            // NullReferenceException here. The stored value goes through Decrypt before it is
            // used.
            return LicenseKeyGenerator.Decrypt(ConfigurationManager.ConnectionStrings["TrinethraConnectionString"].ConnectionString);
        }

        private static void ProcessXcopy(string SolutionDirectory, string TargetDirectory)
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = true;
            startInfo.FileName = "xcopy";
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // Both paths are quoted so spaces survive. /e copies subdirectories including empty
            // ones, /y overwrites without prompting and /I treats the target as a directory.
            startInfo.Arguments = "\"" + SolutionDirectory + "\" " + "\"" + TargetDirectory + "\"" + @" /e /y /I";

            try
            {
                // Start the process with the info we specified.Call WaitForExit and then the
                // using statement will close.
                using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                    // Exit codes 0 and 1 (no files found) are accepted and higher codes throw. The
                    // exception is logged and rethrown so BackupDB reports the failure.
                    if (exeProcess.ExitCode > 1)
                    {
                        throw new InvalidOperationException("xcopy exited with code " + exeProcess.ExitCode);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during DB backup", ex);
                throw;
            }
        }

        #region Common Member Methods

        public override bool InTransaction
        {
            get
            {
                try
                {
                    // && binds tighter than ||. A location counts as changed only when it is
                    // non-empty and differs from the snapshot, while each of the three flags
                    // counts on any difference.
                    return !string.IsNullOrEmpty(this.ToolsSettings.BackupLocation) && !this.ToolsSettings.BackupLocation.Equals(this.oldToolsSettings.BackupLocation) ||
                        !string.IsNullOrEmpty(this.ToolsSettings.RemoteTransferLocation) && !this.ToolsSettings.RemoteTransferLocation.Equals(this.oldToolsSettings.RemoteTransferLocation) ||
                        !string.IsNullOrEmpty(this.ToolsSettings.AuditRecordingsLocation) && !this.ToolsSettings.AuditRecordingsLocation.Equals(this.oldToolsSettings.AuditRecordingsLocation) ||
                        !this.ToolsSettings.IsDorvetecCare.Equals(this.oldToolsSettings.IsDorvetecCare) ||
                        !this.ToolsSettings.IsDicomServer.Equals(this.oldToolsSettings.IsDicomServer) ||
                        !this.ToolsSettings.IsRemoteTransfer.Equals(this.oldToolsSettings.IsRemoteTransfer);
                }
                catch (Exception ex)
                {
                    // Any exception, for example from a null snapshot or model, reports no pending
                    // edits.
                    Logger.LogError("error exiting the data", ex);
                    return false;
                }
            }

            // Assignments are discarded; the value is always recomputed from the comparison.
            set
            {
            }
        }

        public override void BeginEdit()
        {
            if (this.ToolsSettings != null)
            {
                // A clone is stored so later edits to ToolsSettings do not reach the snapshot.
                this.oldToolsSettings = this.ToolsSettings.Clone();
            }
        }

        public override void EndEdit()
        {
            // Saves under the "Tools" key, then reloads the stored copy and snapshots it again so
            // InTransaction becomes false.
            this.repo.UpdateSettings<ToolsSettingsModel>(this.ToolsSettings, "Tools");
            this.ToolsSettings = this.repo.GetSavedToolsConfigurtion();
            this.oldToolsSettings = this.ToolsSettings.Clone();
        }

        public override void CancelEdit()
        {
            if (this.oldToolsSettings != null)
            {
                // A clone of the snapshot is restored, which keeps the snapshot separate for a
                // later cancel.
                this.ToolsSettings = this.oldToolsSettings.Clone();
            }

            this.InTransaction = false;
        }
        #endregion
    }
}
