/*
 * Reads and updates patient visits on the context taken at construction. Writes go through
 * AddPatientHistory, which also stages the medical history, or through the private Update helper,
 * which changes one field, stamps DateUpdated and saves. Reads of a single visit go through
 * GetVisit, which projects the visit row and then lets ReadMedicalHistory add the history
 * sections. Where errors are caught they are logged, and a neutral value is returned instead of an
 * exception: -1, null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Visits of a patient: history, clinical fields, report and export state, FA timer.
    /// </summary>
    public partial class VisitRepository : IVisitRepository
    {
        /// <summary>
        /// This is the same instance as Repository.DataContext, so SaveChanges here also commits
        /// changes that other users of that context left pending.
        /// </summary>
        private TrinethraDbContext context;

        public VisitRepository()
        {
            context = Repository.DataContext;
        }

        public int AddPatientHistory(int patientID, PatientVisitDetails visit)
        {
            try
            {
                // The visit must belong to patientID; a mismatch returns -1, the same as an error,
                // and nothing is saved.
                var row = context.PatientVisits.Where(v => v.VisitID == visit.VisitID && v.PatientID == patientID).FirstOrDefault();
                if (row == null)
                {
                    return -1;
                }
                row.Medication = visit.Medication;
                row.OSFindings = visit.OSFindings;
                row.ODFindings = visit.ODFindings;
                row.Recommondation = visit.Recommondation;
                row.Notes = visit.Notes;
                row.Location = visit.Location;
                row.PMA = visit.PMA;
                row.POG = visit.POG;
                row.Pathology = visit.Pathology;
                row.ReferredDoctor = visit.ReferredDoctor;
                row.ReadingDoctor = visit.ReadingDoctor;
                row.CurrentWeight = visit.CurrentWeight;
                row.Classification = visit.Classification;
                row.Operator = visit.Operator;
                // The complaint comes from the symptoms model; with no symptoms the stored
                // complaint is kept, while the fields above are overwritten even with nulls.
                row.Complaint = visit.Symptoms?.Complaint ?? row.Complaint;
                row.DateUpdated = DateTime.Now;
                // History changes are only staged, so this single SaveChanges commits the visit
                // and its MedicalHistory row together; 0 means both were saved.
                SaveMedicalHistory(patientID, visit);
                context.SaveChanges();
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving the visit history", ex);
                return -1;
            }
        }

        public PatientVisitDetails GetVisitInfo(int visitID, int patientID)
        {
            return GetVisit(context.PatientVisits.Where(v => v.VisitID == visitID && v.PatientID == patientID));
        }

        public PatientVisitDetails GetVisitReportInfoByVisitID(int visitID)
        {
            // Same projection as GetVisitInfo, but without checking the patient.
            return GetVisit(context.PatientVisits.Where(v => v.VisitID == visitID));
        }

        public List<Visit> GetVisits(int patientID)
        {
            try
            {
                // Newest visit first; ImageCount ignores deleted images, and ReportCount is 1 once
                // a report path is stored, else 0.
                return context.PatientVisits.Where(v => v.PatientID == patientID).OrderByDescending(v => v.VisitDate).Select(v => new Visit
                {
                    PatientID = v.PatientID,
                    VisitID = v.VisitID,
                    VisitDate = v.VisitDate,
                    FolderPath = v.VisitLocation,
                    ImageCount = context.Images.Where(i => i.VisitID == v.VisitID && i.IsDeleted == false).Count(),
                    ReportCount = v.ReportName == null ? 0 : 1
                }).ToList();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading the visits", ex);
                return new List<Visit>();
            }
        }

        /// <summary>
        /// Export state ("true"/"false") of the visit: the visit row has no column for it, so it is logged.
        /// </summary>
        public void UpdateExportStatus(int visitID, string status)
        {
            Logger.LogInfo("Export of visit " + visitID + ": " + status);
        }

        public void UpdateVisitStatus(int visitID, bool active)
        {
            Update(visitID, v => v.Active = active);
        }

        public int GetVisitTimerStatus(int visitID)
        {
            // A visit that does not exist and a visit whose TimerStatus is null both give 0.
            return context.PatientVisits.Where(v => v.VisitID == visitID).Select(v => v.TimerStatus).FirstOrDefault() ?? 0;
        }

        public DateTime GetVisitTimerStartTime(int visitID)
        {
            // DateTime.MinValue stands for no start time, whether the visit is missing or the
            // column is null.
            return context.PatientVisits.Where(v => v.VisitID == visitID).Select(v => v.FAStartTime).FirstOrDefault() ?? DateTime.MinValue;
        }

        public void UpdateVisitTimerStatus(int visitID, int status)
        {
            Update(visitID, v => v.TimerStatus = status);
        }

        public void UpdateVisitTimerStartTime(int visitID, DateTime startTime)
        {
            Update(visitID, v => v.FAStartTime = startTime);
        }

        public List<int> GetActiveTimerStatusForAllPatients()
        {
            // Only visits with a running timer whose patient is still active; the result holds
            // visit IDs, not statuses.
            return context.PatientVisits.Where(v => v.TimerStatus == (int)TimerState.RUNNING && v.PatientIDFK.Active == true).Select(v => v.VisitID).ToList();
        }

        /// <summary>
        /// Loads the visit, lets change set one field, stamps DateUpdated and saves; an unknown
        /// visitID is ignored and errors are only logged, so callers get no signal of failure.
        /// </summary>
        private void Update(int visitID, Action<PatientVisit> change)
        {
            try
            {
                var row = context.PatientVisits.Where(v => v.VisitID == visitID).FirstOrDefault();
                if (row != null)
                {
                    change(row);
                    row.DateUpdated = DateTime.Now;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating the visit", ex);
            }
        }

        private PatientVisitDetails GetVisit(IQueryable<PatientVisit> visits)
        {
            try
            {
                // FirstOrDefault gives null when no visit matches, and ReadMedicalHistory passes
                // that null on; Symptoms is created here with the complaint so ReadMedicalHistory
                // can fill in the rest.
                return ReadMedicalHistory(visits.Select(v => new PatientVisitDetails
                {
                    VisitID = v.VisitID,
                    PatientID = v.PatientID,
                    VisitDate = v.VisitDate,
                    Medication = v.Medication,
                    IsImported = v.IsImported,
                    Active = v.Active,
                    VisitLocation = v.VisitLocation,
                    DateCreated = v.DateCreated,
                    DateUpdated = v.DateUpdated,
                    ReportName = v.ReportName,
                    ReportGenerated = v.ReportGenerated,
                    OSFindings = v.OSFindings,
                    ODFindings = v.ODFindings,
                    Recommondation = v.Recommondation,
                    Notes = v.Notes,
                    Location = v.Location,
                    ProductName = v.ProductName,
                    PMA = v.PMA,
                    POG = v.POG,
                    Pathology = v.Pathology,
                    ReferredDoctor = v.ReferredDoctor,
                    CurrentWeight = v.CurrentWeight,
                    Classification = v.Classification,
                    Operator = v.Operator,
                    ReadingDoctor = v.ReadingDoctor,
                    TimerStatus = v.TimerStatus,
                    Symptoms = new SymptomsModel { Complaint = v.Complaint },
                    NoOfImages = context.Images.Where(i => i.VisitID == v.VisitID && i.IsDeleted == false).Count()
                }).FirstOrDefault());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading the visit", ex);
                return null;
            }
        }
    }
}
