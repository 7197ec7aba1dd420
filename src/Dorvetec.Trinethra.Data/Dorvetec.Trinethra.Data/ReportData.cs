/*
 * Carries what one report render uses: header and footer text, patient and visit fields, findings,
 * several image lists split by OD and OS, and prescription data. Only FullName is computed, and
 * every other member is stored as assigned. ReportListModel holds a single report path.
 */
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Data
{
    public class ReportData
    {
        public string HeaderText { get; set; }
        public string HeaderLogo { get; set; }
        public string GenerationDate { get; set; }
        public string BrandingLogo { get; set; }
        public string FooterText { get; set; }
        public string Mrn { get; set; }
        public string Gender { get; set; }
        public int? Age { get; set; }
        public DateTime? Dob { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Recomputed on each read by passing FirstName and LastName to ContentFormater.CreateCsv
        /// and that result, with 24, to AppendElipses. PatientDetails.FullName makes the same call,
        /// so both show names the same way.
        /// </summary>
        public string FullName
        {
            get
            {
                return ContentFormater.AppendElipses(ContentFormater.CreateCsv(FirstName, LastName), 24);
            }
        }
        public string VisitDateTime { get; set; }
        public string OsFindings { get; set; }
        public string OdFindings { get; set; }
        public string Recommendation { get; set; }
        public bool isPasswordProtected { get; set; }
        public string GuardianName { get; set; }
        /// <summary>
        /// Weights are double? here, while PatientDetails stores them as int?.
        /// </summary>
        public double? BirthWeight { get; set; }
        public double? CurrentWeight { get; set; }
        public string POG { get; set; }
        public string PMA { get; set; }
        /// <summary>
        /// A string, kept apart from the DateTime? Dob above; neither is filled from the other.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string ReferredDoctor { get; set; }
        public string ReadingDoctor { get; set; }
        public string Pathology { get; set; }
        public string Classification { get; set; }
        public string Operator { get; set; }
        public string Location { get; set; }
        public string  AccessionNumber { get; set; }

        /// <summary>
        /// None of the image lists is initialised, so each is null until assigned and needs a null
        /// check before iteration.
        /// </summary>
        public List<ImageDetails> MarkedImages { get; set; }

        public List<ImageDetails> OSMarkedImages { get; set; }

        public List<ImageDetails> ODMarkedImages { get; set; }
        public string Annotations { get; set; }
        public string Email { get; set; }
        public List<ImageDetails> lliODMarkedImages { get; set; }
        public List<ImageDetails> lliOSMarkedImages { get; set; }
        public List<ImageDetails> MgaUpperLidODMarkedImages { get; set; }
        public List<ImageDetails> MgaUpperLidOSMarkedImages { get; set; }
        public List<ImageDetails> MgaLowerLidODMarkedImages { get; set; }
        public List<ImageDetails> MgaLowerLidOSMarkedImages { get; set; }
        public List<ImageDetails> TmaODMarkedImages { get; set; }
        public List<ImageDetails> TmaOSMarkedImages { get; set; }
        /// <summary>
        /// PowerJson and GlassPrescription, like RefractionReadingsJson and RefractionReadings, are
        /// separate members; nothing here keeps the text and object forms in step.
        /// </summary>
        public string PowerJson { get; set; }
        public GlassPrescription GlassPrescription { get; set; }
        public string RefractionReadingsJson { get; set; }
        public GlassPrescription RefractionReadings { get; set; }
        public string CustomReportName { get; set; }
        public string ReportLocation { get; set; }
    }

    public class ReportListModel
    {
        public string Report_Path { get; set; }
    }
}
