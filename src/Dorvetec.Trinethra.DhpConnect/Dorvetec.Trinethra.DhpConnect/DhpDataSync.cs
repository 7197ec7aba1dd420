/*
 * Synchronizes local patient visits with a remote telecare service over `DhpClientInteraction`,
 * using settings kept as JSON in the database. `LoadDataSync` pings the service, reloads the
 * settings into `dhpConfig`, logs in when needed, then pushes pending visits, pulls finished
 * reports and deletes files already uploaded, in that order. The token and configured flag live in
 * `DataModel` and are shared by every remote call here. After each remote call the code checks
 * `DhpClientInteraction.unAuthorized` and logs in again, returning at once if that fails.
 * `PurgeData` is a separate entry point that removes visit folders of inactive patients.
 */
using Dorvetec.Trinethra.Dicm.Persistance;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Dicm.Util;
using Dorvetec.Trinethra.Loging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace Dorvetec.Trinethra.DhpConnect
{
    public static class DhpDataSync
    {
        /// <summary>
        /// Reloaded on each `LoadDataSync` pass that gets past the ping. If loading throws, it
        /// keeps the previous value, or null on the first pass. `Login` dereferences it without a
        /// null check, which holds because every caller is reached only after the null and
        /// `EnableDHP` check in `LoadDataSync`.
        /// </summary>
        private static DhpConfigurationModel dhpConfig;
        /// <summary>
        /// Name of the subfolder under a visit's location that receives report PDFs. For example, a
        /// location `D:\V\12` gives `D:\V\12\Report`.
        /// </summary>
        private const string REPORT = "Report";
        private const string PDF_EXTENSION = ".pdf";
        /// <summary>
        /// A failed login at this level ends the whole pass, so nothing is pushed, pulled or
        /// deleted.
        /// </summary>
        public static void LoadDataSync()
        {
            // When the service does not answer, the settings are not reloaded either, so
            // `dhpConfig` keeps whatever an earlier pass loaded.
            if (!DhpClientInteraction.ping())
            {
                return;
            }
            LoadDhpConfigData();
            // The null-conditional is needed because a failed first load leaves `dhpConfig` null.
            Logger.LogInfo("FENRADEX-Tele: DHP config data loaded || User: " + dhpConfig?.UserName);
            if (dhpConfig != null && dhpConfig.EnableDHP)
            {
                // Login is attempted when the app was never configured, the token is null or
                // empty, or the previous call was rejected as unauthorized.
                if (!DataModel.isAppConfigured || string.IsNullOrEmpty(DataModel.accessToken) || DhpClientInteraction.unAuthorized)
                {
                    bool status = Login();

                    if (!status)
                    {
                        return;
                    }
                }
                // Rechecked because only a successful `Login` sets this flag.
                if (DataModel.isAppConfigured)
                {
                    PushImagesToFHTelecare();
                    GetDataFromFHTelecare();
                    // Delete dicm files uploaded to FHTelecare earlier
                    DeleteDhpUploadedDcmFiles();
                }
            }
        }
        /// <summary>
        /// Handles pending spooler rows one visit at a time. For each visit it registers or updates
        /// the visit with custom field values, uploads each of the visit's files, and marks the
        /// case complete only if registration and every upload succeeded. Finally it records the
        /// new status for the whole visit.
        /// </summary>
        private static void PushImagesToFHTelecare()
        {
            try
            {
                //Getting pending patient details
                List<SpoolerModel> spoolerData = new List<SpoolerModel>(DbManager.GetDhpSpoolerPendingData());
                // Grouping by `VisitID` makes each visit get one registration and one completion
                // call, however many files it has.
                var groupedSpoolerData = spoolerData.GroupBy(sd => sd.VisitID).ToList();
                foreach (var pushItem in groupedSpoolerData)
                {
                    // Field definitions are fetched again for every visit. A null result stops the
                    // whole push, not just this visit.
                    CustomFieldResponse customerFields = DhpClientInteraction.GetCustomFields("Neo", DataModel.accessToken);
                    if (customerFields == null)
                    {
                        Logger.LogInfo("FENRADEX-Tele: custom fields null");
                        return;
                    }
                    // Starts true and is ANDed with each upload result, so a single failure blocks
                    // completion for the visit.
                    bool uploadStatus = true;
                    bool patientVisitstatus = false;
                    bool pushCaseCompleteStatus = false;
                    string mPatientId = pushItem.First().Details.MRN;
                    // The visit-date value is what is sent to the service as the visit identifier,
                    // both here and in the completion and diagnosis calls.
                    string mVisitId = pushItem.First().Details.FhTeleVisitDate;
                    string patientName = pushItem.First().Details.FullName;
                    // `.Value` requires a non-null visit id. A null one throws, and the outer
                    // catch then abandons all remaining visits.
                    VisitNotes visitNotes = DbManager.GetVisitNotes(pushItem.First().VisitID.Value, Convert.ToInt32(pushItem.First().Details.PatientID));
                    PatientDetails patientDetails = DbManager.GetPatientDetails(mPatientId);
                    List<PatientEntityModel> reqObj = new List<PatientEntityModel>();
                    // Builds one entry per field definition the service returned. Each value is
                    // looked up by the lowercased field name, so a name the lookup does not know
                    // yields a null value.
                    foreach (CustomFieldResponse.CustomField names in customerFields.data.customFields)
                    {
                        PatientEntityModel patientEntityModel = new PatientEntityModel();
                        patientEntityModel.customFieldId = names.id;
                        patientEntityModel.fieldName = names.fieldName;
                        patientEntityModel.fieldValue = getValueByFieldName(names.fieldName.ToLower(), patientDetails, visitNotes);
                        reqObj.Add(patientEntityModel);
                    }
                    string PatientEntityObj = JsonConvert.SerializeObject(reqObj);
                    patientVisitstatus = DhpClientInteraction.AddOrUpdatePatientVisit(mPatientId, mVisitId, mPatientId, PatientEntityObj, DataModel.accessToken);
                    Logger.LogInfo($"FENRADEX-Tele: AddOrUpdatePatientVisit: MRN: {mPatientId} Name: {patientName} VisitID: {mVisitId} Status: {patientVisitstatus}");

                    // The rejected call is not retried. If re-login succeeds, the flow continues
                    // on the status already returned.
                    if (DhpClientInteraction.unAuthorized)
                    {
                        bool status = Login();
                        if (!status)
                        {
                            return;
                        }
                    }
                    if (patientVisitstatus)
                    {
                        foreach (SpoolerModel data in pushItem)
                        {
                            data.Details.DhpUserName = dhpConfig.UserName;
                            // The `&&` short-circuits: after the first failed upload,
                            // `uploadImages` is no longer called for the visit's remaining files.
                            // Those files are neither sent nor given a status in this pass. For
                            // example, with files A, B and C, if B fails then C is skipped.
                            uploadStatus = uploadStatus && uploadImages(data, mPatientId, mVisitId);
                            if (DhpClientInteraction.unAuthorized)
                            {
                                bool status = Login();
                                if (!status)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A visit that could not be registered gets no uploads and no completion
                        // call; its rows keep their pending state.
                        uploadStatus = false;
                    }

                    if (uploadStatus)
                    {
                        pushCaseCompleteStatus = DhpClientInteraction.pushCasetoComplete(mVisitId, DataModel.accessToken);
                        Logger.LogInfo($"FENRADEX-Tele: pushCaseStatus: MRN: {mPatientId} Name: {patientName} VisitID: {mVisitId} Status: {pushCaseCompleteStatus}");
                        if (pushCaseCompleteStatus)
                        {
                            // The `PurgeData` setting decides which final status the whole visit's
                            // rows receive once the case is complete.
                            DbManager.UpdateDhpStatusByVisit(dhpConfig.PurgeData ? UploadStatusType.DHPDataPurged : UploadStatusType.DHPPushCompleted, pushItem.First().VisitID);
                        }

                        if (DhpClientInteraction.unAuthorized)
                        {
                            bool status = Login();
                            if (!status)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends processing of all remaining visits for this pass.
                Logger.LogError("Error PushImagesToFHTelecare", ex);
            }
        }

        /// <summary>
        /// Uploads one file with form fields tying it to the visit and patient, and records an
        /// uploaded or failed status for that file. A missing file is marked failed without a
        /// remote call.
        /// </summary>
        private static bool uploadImages(SpoolerModel data, string mPatientID, string mVisitID)
        {
            bool reportStatus;
            string strDataParams = data.DCMFile_Path;
            if (!File.Exists(strDataParams))
            {
                DbManager.UpdateDhpStatusForFileUploaded(UploadStatusType.DHPDataUploadFail, strDataParams, data.Details);
                Logger.LogInfo("FENRADEX-Tele: File does not exist to uploadImages " + strDataParams);
                return false;
            }
            NameValueCollection nvc = new NameValueCollection();
            nvc["offlineCaseId"] = mVisitID;
            nvc["manualMrn"] = mPatientID;
            nvc["imageType"] = Utils.GetImageType(data.Details.ImageType);
            nvc["laterality"] = data.Details.Laterality;
            nvc["fileName"] = Path.GetFileName(strDataParams);
            // The device name and DICOM flag are sent as fixed values for every file.
            nvc["deviceName"] = "NEOHD";
            nvc["isDicom"] = "true";
            nvc["sopInstanceUId"] = data.Details.SopInstanceID;
            string contentType = null;
            // The match uses `Contains` on the lowercased extension, so `.DCM` matches too. A file
            // with no extension gets an empty string here and a null content type.
            if (Path.GetExtension(strDataParams).ToLower().Contains("dcm"))
            {
                contentType = "image/dcm";
            }
            reportStatus = DhpClientInteraction.UploadFile(strDataParams, "files", contentType, nvc, DataModel.accessToken);
            Logger.LogInfo($"FENRADEX-Tele: Image file uploaded: {strDataParams} Status: {reportStatus}");
            if (reportStatus)
            {
                DbManager.UpdateDhpStatusForFileUploaded(UploadStatusType.DHPDataUploaded, strDataParams, data.Details);
            }
            else
            {
                DbManager.UpdateDhpStatusForFileUploaded(UploadStatusType.DHPDataUploadFail, strDataParams, data.Details);
            }
            return reportStatus;
        }

        /// <summary>
        /// For visits in completed status, fetches the diagnosis. When it carries a report URL, the
        /// method downloads the report as base64, writes it as `&lt;visit id&gt;.pdf` under the
        /// visit's `Report` folder, and records the received status and folder.
        /// </summary>
        private static void GetDataFromFHTelecare()
        {
            try
            {
                List<SpoolerModel> spoolerData = DbManager.GetDhpSpoolerCompletedData();
                var groupedSpoolerData = spoolerData.GroupBy(sd => sd.VisitID).ToList();
                foreach (var completedCases in groupedSpoolerData)
                {
                    string mPatientId = completedCases.First().Details.MRN;
                    string mVisitId = completedCases.First().Details.FhTeleVisitDate;
                    string visitLocation = completedCases.First().Details.VisitLocation;
                    string reportSavePath = visitLocation + Path.DirectorySeparatorChar + REPORT;
                    string reportBase64 = string.Empty;
                    int? visitId = completedCases.First().VisitID;
                    string patientName = completedCases.First().Details.FullName;
                    // The folder is created before the diagnosis is requested, so it exists even
                    // when no report arrives.
                    if (!Directory.Exists(reportSavePath))
                        Directory.CreateDirectory(reportSavePath);

                    // For a visit id `X` and location `D:\V\12`, the file is
                    // `D:\V\12\Report\X.pdf`.
                    string reportName = mVisitId + PDF_EXTENSION;
                    var saveFilePath = Path.Combine(reportSavePath, reportName);
                    GetDiagnosisResponse diagnosisResult = DhpClientInteraction.getDiagnosis(mPatientId, mVisitId, DataModel.accessToken);
                    if (DhpClientInteraction.unAuthorized)
                    {
                        bool status = Login();
                        if (!status)
                        {
                            return;
                        }
                    }
                    // The diagnosis is copied into `InboundData`, but only its report URL decides
                    // whether anything is saved. A diagnosis without a URL leaves the visit's
                    // status unchanged, so it is asked for again on the next pass.
                    if (diagnosisResult != null)
                    {
                        var inboundData = new InboundData();
                        inboundData.InboxComments = diagnosisResult.data.comments;
                        inboundData.InboxDiagnosisDataLeft = diagnosisResult.data.findingsLeft;
                        inboundData.InboxDiagnosisDataRight = diagnosisResult.data.findingsRight;
                        inboundData.InboxDoctorName = diagnosisResult.data.doctorName;
                        inboundData.RejectedReason = diagnosisResult.data.rejectedReason;
                        inboundData.ReportURL = diagnosisResult.data.reportURL;
                        if (!string.IsNullOrEmpty(inboundData.ReportURL))
                        {
                            reportBase64 = DhpClientInteraction.getBase64StringbyblobURL(inboundData.ReportURL, DataModel.accessToken);
                        }
                        if (!string.IsNullOrEmpty(reportBase64))
                        {
                            // Invalid base64 throws, and the outer catch then skips all remaining
                            // visits. `WriteAllBytes` overwrites an existing report of the same
                            // name.
                            var pdfBytes = Convert.FromBase64String(reportBase64);
                            File.WriteAllBytes(saveFilePath, pdfBytes);
                            Logger.LogInfo($"FENRADEX-Tele: MRN: {mPatientId} Name: {patientName} VisitID: {mVisitId} Report file downloaded from dhp: {saveFilePath} ");
                            DbManager.UpdateDhpReportStatus(UploadStatusType.DHPFileReceived, visitId);
                            // Stores the `Report` folder path, not the PDF's file path.
                            DbManager.UpdateDhpReportPathToVisit(visitId, reportSavePath);
                        }
                        if (DhpClientInteraction.unAuthorized)
                        {
                            bool status = Login();
                            if (!status)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, without the exception object the other handlers
                // pass.
                Logger.LogError("error GetDataFromFHTelecare: " + ex.Message);
            }
        }
        /// <summary>
        /// For each visit awaiting purge, checks whether its patient is inactive and, if so,
        /// deletes every folder of all that patient's visits. A patient with several such visits is
        /// handled once per visit. Later rounds find the folders gone, and the `Directory.Exists`
        /// check makes them no-ops.
        /// </summary>
        public static void PurgeData()
        {
            try
            {
                List<SpoolerModel> spoolerData = DbManager.GetDhpSpoolerPurgeData();
                var groupedSpoolerData = spoolerData.GroupBy(sd => sd.VisitID).ToList();
                foreach (var item in groupedSpoolerData)
                {
                    var patientId = Convert.ToInt32(item.First().Details.PatientID);
                    bool isPatietActive = DbManager.GetPatientActive(patientId);
                    if (!isPatietActive)
                    {
                        List<string> visitLocations = DbManager.GetAllVisitsByPatient(patientId);
                        foreach (string visitLocation in visitLocations)
                        {
                            if (Directory.Exists(visitLocation))
                            {
                                // The recursive delete also removes the downloaded `Report`
                                // subfolder and any files not yet uploaded.
                                Directory.Delete(visitLocation, true);
                                Logger.LogInfo($"FENRADEX-Tele:- PurgeData " + visitLocation);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while purging FENRADEX-Tele data", ex);
            }
        }
        // Delete dcm uploaded to dhp server
        private static void DeleteDhpUploadedDcmFiles()
        {
            try
            {
                // Each returned path is a file. After deleting it, the method removes the file's
                // parent folder, but only when that folder is empty.
                List<string> dirPaths = DbManager.GetDhpUploadedDcmFilesToDelete();
                foreach (string dirPath in dirPaths)
                {
                    if (File.Exists(dirPath))
                    {
                        File.Delete(dirPath);
                        Logger.LogInfo($"FENRADEX-Tele: Deleted dhp uploaded file " + dirPath);
                    }
                    // This runs even when the file was already gone, so an empty parent left over
                    // from an earlier pass is still removed.
                    string saveFilePathDirectory = new DirectoryInfo(dirPath).Parent.FullName;
                    if (Directory.Exists(saveFilePathDirectory))
                    {
                        // Checking to see if the directory is empty or not and then deleting it. 
                        // Directory should be empty since the files are containing to "Right" & "Left" Directory
                        if (Directory.GetFiles(saveFilePathDirectory).Length == 0 && Directory.GetDirectories(saveFilePathDirectory).Length == 0)
                        {
                            Directory.Delete(saveFilePathDirectory);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Logger.LogError("FENRADEX-Tele: Error deleting uploaded files", ex);
            }
        }
        /// <summary>
        /// Missing settings give a default-constructed model. Malformed JSON throws, and the catch
        /// then leaves the previous `dhpConfig` in place.
        /// </summary>
        private static void LoadDhpConfigData()
        {
            try
            {
                string configuration = DbManager.GetDhpSettings();
                if (configuration == null)
                {
                    dhpConfig = new DhpConfigurationModel();
                }
                else
                {
                    dhpConfig = JsonConvert.DeserializeObject<DhpConfigurationModel>(configuration);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error loding FENRADEX-Tele config data", ex);
            }
        }
        /// <summary>
        /// Fails without contacting the service when either credential is empty. On success it
        /// stores the token and sets the configured flag. A failed login never clears that flag.
        /// </summary>
        private static bool Login()
        {
            if (string.IsNullOrEmpty(dhpConfig.UserName) || string.IsNullOrEmpty(dhpConfig.Password))
            {
                return false;
            }
            string userName = dhpConfig.UserName;
            string password = dhpConfig.Password;
            // The old token is overwritten even when the request fails. A failed re-login
            // therefore leaves the token null, so the next pass tries to log in again.
            DataModel.accessToken = DhpClientInteraction.getAccessToken(userName, password);
            if (DataModel.accessToken != null)
            {
                DataModel.isAppConfigured = true;
                return true;
            }
            else
            {
                Logger.LogInfo("FENRADEX-Tele: login fail accessToken null");
                return false;
            }
        }

        /// <summary>
        /// Maps a lowercased custom field name to the matching patient or visit value; the
        /// comparison is exact and case-sensitive. For example, `"Birth Weight"` lowered to `"birth
        /// weight"` with a weight of 1500 gives `"1500 (g)"`. Some known fields return an empty
        /// string, while unknown names return null, so the two end up different in the serialized
        /// JSON. The findings cases dereference `visitNotes`, so they need it non-null.
        /// </summary>
        public static string getValueByFieldName(string name, PatientDetails patientDetails, VisitNotes visitNotes)
        {
            switch (name)
            {
                case "mrn":
                    return patientDetails.MRN;
                case "symptoms":
                    return string.Empty;
                case "pog":
                    return patientDetails.POG;
                case "pma":
                    return patientDetails.PMA;
                case "gender":
                    return patientDetails.Gender;
                case "patient name":
                    return patientDetails.FullName;
                case "location":
                    return patientDetails.Location;
                case "screened by":
                    return patientDetails.Operator;
                case "dob":
                    return Utils.ConvertDobToString(patientDetails.DateOfBirth);
                case "risk factor":
                    return string.Empty;
                case "birth weight":
                    return patientDetails.BirthWeight.ToString() + " (g)";
                case "current weight":
                    return patientDetails.CurrentWeight.ToString() + " (g)";
                case "pathology":
                    return patientDetails.Pathology;
                case "classification":
                    return patientDetails.Classification;
                case "notes":
                    return patientDetails.Notes;
                case "patientofflineid":
                    return patientDetails.MrnLocalId;
                case "caseofflineid":
                    return string.Empty;
                case "findings right":
                    return visitNotes.RightFindings;
                case "findings left":
                    return visitNotes.LeftFindings;
                case "phone":
                    return patientDetails.Phone;
                case "email":
                    return patientDetails.Email;
                case "parent name":
                    return patientDetails.GuardianName;
                case "address":
                    return patientDetails.FullAddress;
                case "referring doctor":
                    return patientDetails.ReferredDoctor;
                case "reading doctor":
                    return patientDetails.ReadingDoctor;
                default:
                    return null;
            }
        }
    }


}
