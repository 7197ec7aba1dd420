/*
 * Static data-access layer over Trinethra_Database, used to find spooled DCM files, read network
 * settings, and record DICOM and DHP upload progress. Every method creates its own context from
 * the shared connection string, runs one query or update, and disposes it, so calls share no state
 * besides that string and can run in any order. Spooler rows are picked by combinations of integer
 * codes in DICOM_Status and DorvetecCare_Status, and the update methods move rows from one code to
 * another. Many methods catch exceptions, log them and return an empty, null or default value; the
 * rest let exceptions reach the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Dicm.Util;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data.Common;


namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public static partial class DbManager
    {
        /// <summary>
        /// Initialised from RegistryUtil the first time DbManager is used, and kept for the life of
        /// the process. CheckDatabaseExists uses its own parameter instead.
        /// </summary>
        static string connectionString = RegistryUtil.ConnectionString;

        /// <summary>
        /// Returns the DCM paths of spooler rows that have Details and whose DICOM_Status is
        /// neither 7 nor 2. There is no catch, so database errors reach the caller.
        /// </summary>
        public static List<String> GetDicomFiles()
        {
            using (var context = new Trinethra_Database(connectionString))
            {
                return context.Spoolers.Where(s => s.DICOM_Status != 7 && s.DICOM_Status != 2 && s.Details != null).Select(s => s.DCMFile_Path).ToList();
            }
        }

        /// <summary>
        /// Tests the given string, not the static one, by opening a real connection. Only
        /// SqlException is caught, logged and turned into false. A malformed string throws from the
        /// builder before any connection is tried. The using block disposes the connection whether
        /// or not Open succeeded.
        /// </summary>
        public static bool CheckDatabaseExists(string connectionString)
        {
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;

            var database = builder["Initial Catalog"];

            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    return true;
                }
                catch (SqlException ex)
                {
                    Logger.LogError("Error during db open ", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns ConfigurationValue of a configuration row of type 1. The result is null when no
        /// such row exists or when the query fails (the failure is logged). The query has no
        /// ordering, so with several type-1 rows the one returned is not fixed.
        /// </summary>
        public static string GetDicomStoreSettings()
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    return context.NetworkConfigurationsEntities.Where(n => n.ConfigurationType == 1).Select(n => n.ConfigurationValue).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting Dicom store settings from db", ex);
                return null;
            }
        }

        /// <summary>
        /// Sets DICOM_Status on the first spooler row whose DCMFile_Path equals filename, using the
        /// enum's integer value. An unknown filename changes nothing. Only one row changes even if
        /// several share the path. Errors are logged, not thrown.
        /// </summary>
        public static void UpdateDicomStatusForFileUploaded(UploadStatusType statusType, string filename)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    Spooler spool = context.Spoolers.Where(s => s.DCMFile_Path == filename).FirstOrDefault();
                    if (spool != null)
                    {
                        spool.DICOM_Status = (int)statusType;
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error updating dicom status type for file uploaded", ex);
            }
        }

        /// <summary>
        /// Paths of rows with DICOM_Status 2 and DorvetecCare_Status 7. GetDicomFiles never returns
        /// these rows, because it excludes DICOM_Status 2. Errors propagate.
        /// </summary>
        public static List<string> GetDicomCompletedFilesToDelete()
        {
            using (var context = new Trinethra_Database(connectionString))
            {
                return context.Spoolers.Where(s => s.DICOM_Status == 2 && s.DorvetecCare_Status == 7 && s.Details != null).Select(s => s.DCMFile_Path).ToList();
            }
        }

        /// <summary>
        /// Same lookup as GetDicomStoreSettings, but for configuration type 3 and with no catch, so
        /// a failure throws instead of returning null.
        /// </summary>
        public static string GetDhpSettings()
        {
            using (var context = new Trinethra_Database(connectionString))
            {
                return context.NetworkConfigurationsEntities.Where(n => n.ConfigurationType == 3).Select(n => n.ConfigurationValue).FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads rows that have Details and whose DorvetecCare_Status is none of 7, 2, 8 or 9,
        /// newest SpoolerID first, and turns each into a SpoolerModel. The status integers are cast
        /// straight to UploadStatusType, and Details is parsed from JSON. If any one row has
        /// unparseable Details, the whole call logs the error and returns an empty list; that row
        /// is not simply skipped.
        /// </summary>
        public static List<SpoolerModel> GetDhpSpoolerPendingData()
        {
            List<SpoolerModel> spoolerList = new List<SpoolerModel>();

            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    // ToList runs the SQL here, so the JSON parsing below happens in memory; LINQ
                    // to Entities could not translate JsonConvert into SQL.
                    List<Spooler> dataList = context.Spoolers.Where(i => i.DorvetecCare_Status != 7 && i.DorvetecCare_Status != 2 && i.DorvetecCare_Status != 8 && i.DorvetecCare_Status != 9 && i.Details != null).OrderByDescending(i => i.SpoolerID).ToList();
                    foreach (Spooler item in dataList)
                    {
                        var obj = new SpoolerModel
                        {
                            SpoolerID = item.SpoolerID,
                            VisitID = item.VisitID,
                            ImageID = item.ImageID,
                            DICOM_Status = (UploadStatusType)item.DICOM_Status,
                            DorvetecCare_Status = (UploadStatusType)item.DorvetecCare_Status,
                            DCMFile_Path = item.DCMFile_Path,
                            Details = JsonConvert.DeserializeObject<SpoolerImageDetails>(item.Details)
                        };

                        spoolerList.Add(obj);
                    }

                    return spoolerList;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting dhp spooler details", ex);
                // A fresh list is returned, so rows converted before the failure are discarded.
                return new List<SpoolerModel>();
            }
        }

        /// <summary>
        /// Returns the visit only when both ids match, and null when the visit is missing or
        /// belongs to another patient. ODFindings goes to RightFindings and OSFindings to
        /// LeftFindings. The projection runs in SQL, so only these five columns are read. Errors
        /// propagate.
        /// </summary>
        public static VisitNotes GetVisitNotes(int visitID, int patientID)
        {
            using (var context = new Trinethra_Database(connectionString))
            {
                return context.PatientVisits.Where(v => v.VisitID == visitID && v.PatientID == patientID)
                                            .Select(v => new VisitNotes
                                            {
                                                VisitID = v.VisitID,
                                                RightFindings = v.ODFindings,
                                                LeftFindings = v.OSFindings,
                                                VisitDate = v.VisitDate,
                                                Recommendations = v.Recommondation,
                                            })
                                            .FirstOrDefault();
            }
        }

        /// <summary>
        /// Rows that have Details and DorvetecCare_Status 2, newest first, converted exactly as in
        /// GetDhpSpoolerPendingData. The pending query excludes 2, so the two lists never overlap.
        /// </summary>
        public static List<SpoolerModel> GetDhpSpoolerCompletedData()
        {
            List<SpoolerModel> spoolerList = new List<SpoolerModel>();

            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    List<Spooler> dataList = context.Spoolers.Where(i => i.DorvetecCare_Status == 2 && i.Details != null).OrderByDescending(i => i.SpoolerID).ToList();
                    foreach (Spooler item in dataList)
                    {
                        var obj = new SpoolerModel
                        {
                            SpoolerID = item.SpoolerID,
                            VisitID = item.VisitID,
                            ImageID = item.ImageID,
                            DICOM_Status = (UploadStatusType)item.DICOM_Status,
                            DorvetecCare_Status = (UploadStatusType)item.DorvetecCare_Status,
                            DCMFile_Path = item.DCMFile_Path,
                            Details = JsonConvert.DeserializeObject<SpoolerImageDetails>(item.Details)
                        };

                        spoolerList.Add(obj);
                    }

                    return spoolerList;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting dhp spooler completed details", ex);
                return new List<SpoolerModel>();
            }
        }

        /// <summary>
        /// Rows that have Details, DorvetecCare_Status 8 and DICOM_Status 7 or 2, newest first.
        /// Conversion and the all-or-nothing failure rule match the pending query.
        /// </summary>
        public static List<SpoolerModel> GetDhpSpoolerPurgeData()
        {
            List<SpoolerModel> spoolerList = new List<SpoolerModel>();

            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    List<Spooler> dataList = context.Spoolers.Where(i => i.DorvetecCare_Status == 8 && (i.DICOM_Status == 7 || i.DICOM_Status == 2) && i.Details != null).OrderByDescending(i => i.SpoolerID).ToList();
                    foreach (Spooler item in dataList)
                    {
                        var obj = new SpoolerModel
                        {
                            SpoolerID = item.SpoolerID,
                            VisitID = item.VisitID,
                            ImageID = item.ImageID,
                            DICOM_Status = (UploadStatusType)item.DICOM_Status,
                            DorvetecCare_Status = (UploadStatusType)item.DorvetecCare_Status,
                            DCMFile_Path = item.DCMFile_Path,
                            Details = JsonConvert.DeserializeObject<SpoolerImageDetails>(item.Details)
                        };

                        spoolerList.Add(obj);
                    }

                    return spoolerList;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting dhp spooler completed details", ex);
                return new List<SpoolerModel>();
            }
        }

        /// <summary>
        /// Both conditions must hold: DorvetecCare_Status must be 8, 9 or 2, and DICOM_Status must
        /// be 2 or 7. For example, a row at DorvetecCare 9 and DICOM 7 is returned, while one at
        /// DorvetecCare 9 and DICOM 3 is not. Returns an empty list on error.
        /// </summary>
        public static List<string> GetDhpUploadedDcmFilesToDelete()
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    return context.Spoolers.Where(i => (i.DorvetecCare_Status == 8 || i.DorvetecCare_Status == 9 || i.DorvetecCare_Status == 2) && (i.DICOM_Status == 2 || i.DICOM_Status == 7) && i.Details != null).Select(i => i.DCMFile_Path).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while GetDhpUploadedDcmFilesToDelete", ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// One VisitLocation per visit of the patient, so duplicates and nulls can appear. An
        /// unknown patient gives an empty list, and so does a failure.
        /// </summary>
        public static List<string> GetAllVisitsByPatient(int PatientID)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    return context.PatientVisits.Where(i => i.PatientID == PatientID).Select(i => i.VisitLocation).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting all visits by patient", ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// FirstOrDefault over a bool yields false when no patient matches, yet a query failure
        /// returns true. So an unknown id reads as inactive, while a database error reads as
        /// active.
        /// </summary>
        public static bool GetPatientActive(int PatientID)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    return context.Patients.Where(i => i.PatientID == PatientID).Select(i => i.Active).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting patient active", ex);
                return true;
            }
        }

        /// <summary>
        /// For the first row with this path, sets DorvetecCare_Status and overwrites Details with
        /// the serialised details. SaveChanges runs even when no row matched, and then it writes
        /// nothing. A null details is stored as the JSON text null: it passes the Details != null
        /// filters above and reads back as a null Details.
        /// </summary>
        public static void UpdateDhpStatusForFileUploaded(UploadStatusType statusType, string filename, SpoolerImageDetails details)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    Spooler spool = context.Spoolers.Where(s => s.DCMFile_Path == filename).FirstOrDefault();
                    if (spool != null)
                    {
                        spool.DorvetecCare_Status = (int)statusType;
                        spool.Details = JsonConvert.SerializeObject(details);
                    }

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error updating dhp status type for file uploaded", ex);
            }
        }

        /// <summary>
        /// Moves every row of the visit that is at DorvetecCare_Status 3 to the given status. Rows
        /// at other codes stay as they are, so a second call finds nothing to change once the rows
        /// have left 3. For example, a visit with rows at 3, 3 and 2 gets only its two rows at 3
        /// updated.
        /// </summary>
        public static void UpdateDhpStatusByVisit(UploadStatusType statusType, int? visitID)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    List<Spooler> spooler = context.Spoolers.Where(s => s.VisitID == visitID && s.DorvetecCare_Status == 3).ToList();
                    foreach (var item in spooler)
                    {
                        item.DorvetecCare_Status = (int)statusType;
                    }

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error updating dhp status  by visit", ex);
            }
        }

        /// <summary>
        /// Same pattern as UpdateDhpStatusByVisit, but only rows currently at DorvetecCare_Status 2
        /// change.
        /// </summary>
        public static void UpdateDhpReportStatus(UploadStatusType statusType, int? visitID)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    List<Spooler> spooler = context.Spoolers.Where(s => s.VisitID == visitID && s.DorvetecCare_Status == 2).ToList();
                    foreach (var item in spooler)
                    {
                        item.DorvetecCare_Status = (int)statusType;
                    }

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error updating dhp report generated status", ex);
            }
        }

        /// <summary>
        /// Stores the report path on the first visit with this id and stamps ReportGenerated with
        /// local time (DateTime.Now, not UTC). Nothing is saved when the visit does not exist.
        /// </summary>
        public static void UpdateDhpReportPathToVisit(int? VisitID, string ReportPath)
        {
            try
            {
                using (var context = new Trinethra_Database(connectionString))
                {
                    PatientVisit visit = context.PatientVisits.Where(v => v.VisitID == VisitID).FirstOrDefault();
                    if (visit != null)
                    {
                        visit.ReportName = ReportPath;
                        visit.ReportGenerated = DateTime.Now;
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("error updating dhp report generated path", ex);
            }
        }
    }
}
