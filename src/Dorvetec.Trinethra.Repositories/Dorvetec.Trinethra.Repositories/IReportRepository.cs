/*
 * Declares the report-side data access that callers use by patient and visit IDs. It records a
 * report path against a visit, stores and looks up registered email addresses, reads and saves
 * print settings, reads email settings, and gathers a visit's images and report content.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IReportRepository
    {
        void AddReportForVisit(int visitID, string reportPath);
        void AddUpdateEmailAddress(RegisteredEmail email);
        RegisteredEmail GetEmailDetails(string emailAddress);
        List<string> GetRegisteredEmails();
        void AddUpdatePrintSettings(PrintSettings printSettings);
        PrintSettings GetPrintSettings();
        EmailSettings GetEmailSettings();
        List<ImageDetails> GetImagesForReport(int patientID, int visitID);
        ReportData GetReportContentData(int patientID, int visitID);
    }
}
