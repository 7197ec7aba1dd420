/*
 * Reads and writes the data a visit report needs, through the context taken from
 * Repository.DataContext at construction. Writing methods change tracked rows and call
 * SaveChanges, logging and swallowing any exception, so a failed write leaves the caller with
 * unchanged state and no error. Print and mail settings and the report template come from new
 * SettingsRepository instances, report images from ReviewRepository and patient fields from
 * PatientRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Persistance.Entities;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Report of a visit: its content, images, the generated file, the mail accounts and the print preset.
    /// </summary>
    public class ReportRepository : IReportRepository
    {
        private TrinethraDbContext context;

        public ReportRepository()
        {
            // Repository.SetContext must have run first; otherwise context is null and each method
            // here fails on its first query.
            context = Repository.DataContext;
        }

        public void AddReportForVisit(int visitID, string reportPath)
        {
            try
            {
                var visit = context.PatientVisits.Where(v => v.VisitID == visitID).FirstOrDefault();
                // An unknown visitID changes nothing and logs nothing.
                if (visit != null)
                {
                    visit.ReportName = reportPath;
                    // The path and the local generation time are saved together; a second call for
                    // the same visit overwrites both.
                    visit.ReportGenerated = DateTime.Now;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving the report of the visit", ex);
            }
        }

        public void AddUpdateEmailAddress(RegisteredEmail email)
        {
            try
            {
                // Rows are matched by exact address, so one address keeps one row: a new address
                // adds a row, and a known one has its password and SMTP server replaced.
                var row = context.EmailRegistration.Where(e => e.EmailAddress == email.EmailAddress).FirstOrDefault();
                if (row == null)
                {
                    row = new EmailRegistrationEntity();
                    context.EmailRegistration.Add(row);
                }
                row.EmailAddress = email.EmailAddress;
                row.AppPassword = email.AppPassword;
                row.SmtpServer = email.SmtpServer;
                context.SaveChanges();
                // Id is filled by the database during SaveChanges, so it is read only after
                // saving; if saving throws, the caller's RegisterEmailID stays as it was.
                email.RegisterEmailID = row.Id;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving the mail account", ex);
            }
        }

        public RegisteredEmail GetEmailDetails(string emailAddress)
        {
            // Returns null when no row has the address; unlike the writers, this method does not
            // catch errors.
            return context.EmailRegistration.Where(e => e.EmailAddress == emailAddress).Select(e => new RegisteredEmail
            {
                RegisterEmailID = e.Id,
                EmailAddress = e.EmailAddress,
                AppPassword = e.AppPassword,
                SmtpServer = e.SmtpServer
            }).FirstOrDefault();
        }

        public List<string> GetRegisteredEmails()
        {
            return context.EmailRegistration.Select(e => e.EmailAddress).ToList();
        }

        public void AddUpdatePrintSettings(PrintSettings printSettings)
        {
            new SettingsRepository().UpdateSettings(printSettings, "PrintSettings");
        }

        public PrintSettings GetPrintSettings()
        {
            return new SettingsRepository().GetPrintSettings();
        }

        public EmailSettings GetEmailSettings()
        {
            return new SettingsRepository().GetEmailSettings();
        }

        public List<ImageDetails> GetImagesForReport(int patientID, int visitID)
        {
            // Keeps only images marked for the report and not deleted, in the order
            // GetAllImageDetails returns them.
            return new ReviewRepository().GetAllImageDetails(visitID).Where(i => i.AddInReport && !i.IsDeleted).ToList();
        }

        public ReportData GetReportContentData(int patientID, int visitID)
        {
            try
            {
                var patient = new PatientRepository().GetPatientAndVisitDetailsByVisitID(visitID);
                var template = new SettingsRepository().GetSavedReportTemplates();
                // The report is refused with null when the visit is missing or belongs to a
                // patient other than patientID.
                if (patient == null || patient.PatientID != patientID)
                {
                    return null;
                }
                // A missing template leaves the header, footer and custom name null and turns
                // password protection off; both times use 24-hour clock, so 2:07 in the afternoon
                // is written 14:07.
                return new ReportData
                {
                    HeaderText = template?.HeaderTextLeft,
                    HeaderLogo = template?.HeaderTextCenter,
                    FooterText = template?.FooterLeftText,
                    CustomReportName = template?.CustomReportName,
                    isPasswordProtected = template?.IsPasswordProtection == true,
                    GenerationDate = DateTime.Now.ToString("dd-MM-yyyy HH:mm"),
                    Mrn = patient.MRN,
                    Gender = patient.Gender,
                    Age = patient.Age,
                    Dob = patient.DateOfBirth,
                    FirstName = patient.FirstName,
                    LastName = patient.LastName,
                    VisitDateTime = patient.VisitDate.ToString("dd-MM-yyyy HH:mm"),
                    OsFindings = patient.OSFindings,
                    OdFindings = patient.ODFindings,
                    Recommendation = patient.Recommendation,
                    GuardianName = patient.ParentName,
                    BirthWeight = patient.BirthWeight,
                    CurrentWeight = patient.CurrentWeight,
                    POG = patient.POG,
                    PMA = patient.PMA,
                    ReferredDoctor = patient.ReferredDoctor,
                    ReadingDoctor = patient.ReadingDoctor,
                    Pathology = patient.Pathology,
                    Classification = patient.Classification,
                    Operator = patient.Operator,
                    Location = patient.Location
                };
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading the report content", ex);
                return null;
            }
        }
    }
}
