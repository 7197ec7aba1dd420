/*
 * Declares access to the stored application settings. It has one generic write path,
 * UpdateSettings, and a getter for each settings group (imaging, print, report templates, tools,
 * DICOM store/worklist/print, DHP, email, advanced). It also reads and appends the audit trail.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface ISettingsRepository
    {
        /// <summary>
        /// Accepts any settings object type together with a string value; implementations decide
        /// how T maps to storage and what the int result means.
        /// </summary>
        int UpdateSettings<T>(T TypeObject, string settingVal);
        ImagerSettings GetImagingSettings();
        PrintSettings GetPrintSettings();
        ReportTemplate GetSavedReportTemplates();
        ToolsSettingsModel GetSavedToolsConfigurtion();
        DicomConfigurationModel GetSavedDICOMSettings();
        List<AuditTrailModel> GetSavedAuditTrail();
        void AddAuditLogs(AuditTrailModel model);
        EmailSettings GetEmailSettings();
        AdvancedSettingsModel GetAdvancedSettings();
        DhpConfigurationModel GetDhpSettings();
        DicomStoreModel GetDicomStoreSettings();
        DicomWorklistModel GetDicomWorklistSettings();
        DicomPrintModel GetDicomPrintSettings();
    }
}
