/*
 * Declares patient operations beyond the generic IRepository members: existence and
 * accession-number checks, visits and worklist entries, paging and search counts, deletion and
 * import, FA timer queries and visit data for export.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IPatientRepository : IRepository<PatientDetails>
    {
        int GetPatientExistId(PatientDetails patient);
        bool CheckAccessionNumberStudyIdExist(PatientDetails patient);
        int CountAllPatients();
        int AddVisit(PatientDetails patient);
        void AddWorklistDetails(PatientDetails patient);
        int AddOrUpdateDeviceDetails(DeviceModel DeviceInfo);
        PatientVisitDetails GetAllVisitInformationByVisitID(int VisitID, int PatientID);
        bool DeletePatientsfromDataBase(List<int> list);
        int GetCurrentPageCount(int currentPage);
        int GetPatientListCount();
        List<ImageDetails> GetImagePath(int visitID);
        /// <summary>
        /// VisitRepository.GetPatientVisitsByPatientID forwards to this unchanged.
        /// </summary>
        List<StudyVisitModel> GetPatientVisitsByPatientID(int PatientID);
        List<PatientDetails> ImportPatientDetails(List<PatientDetails> PatientInfo);
        int GetVisitTimerStatusForPatient(int PatientID);
        int GetActiveTimerVisitIdForPatientDeleting(int PatientID);
        List<PatientDetails> GetDeletedPatients();
        List<PatientDetails> GetAllPatients(int pageIndex, int patientPerPage);
        List<PatientDetails> GetPatientsByKey(string key, int pageIndex, int patientPerPage);
        int GetSearchPatientListCount(string key);
        PatientDetails GetPatientDetailsForVisitID(int visitID);
        List<PatientVisitDataExportModel> GetPatientAndVisitDetailsByDateFilter(DateTime startDate, DateTime endDate);
        /// <summary>
        /// ReportRepository reads a visit's report fields through this and treats a null result, or
        /// one whose PatientID differs, as no report.
        /// </summary>
        PatientVisitDataExportModel GetPatientAndVisitDetailsByVisitID(int visitID);
    }
}
