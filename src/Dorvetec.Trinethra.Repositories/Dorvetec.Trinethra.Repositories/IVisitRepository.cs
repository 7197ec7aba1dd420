/*
 * Declares per-visit data access for a patient. It adds history, reads visit info, lists visits,
 * and updates export and active status. It also reads and writes a visit timer, held as an int
 * status plus a start time.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IVisitRepository
    {
        int AddPatientHistory(int patientID, PatientVisitDetails visit);
        PatientVisitDetails GetVisitInfo(int visitID, int patientID);
        PatientVisitDetails GetVisitReportInfoByVisitID(int visitID);
        List<Visit> GetVisits(int patientID);
        List<StudyVisitModel> GetPatientVisitsByPatientID(int patientID);
        void UpdateExportStatus(int visitID, string status);
        void UpdateVisitStatus(int visitID, bool active);
        int GetVisitTimerStatus(int visitID);
        DateTime GetVisitTimerStartTime(int visitID);
        void UpdateVisitTimerStatus(int visitID, int status);
        void UpdateVisitTimerStartTime(int visitID, DateTime startTime);
        /// <summary>
        /// Returns plain ints rather than visit objects, for checking timers across all patients at
        /// once.
        /// </summary>
        List<int> GetActiveTimerStatusForAllPatients();
    }
}
