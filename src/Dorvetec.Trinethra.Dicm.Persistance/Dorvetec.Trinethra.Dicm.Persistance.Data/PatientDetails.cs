/*
 * Describes one patient record through settable identity, demographic, contact, address, clinical
 * and study properties. Three read-only properties build display text from the stored values on
 * every read. FullName and FullAddress join two parts through ContentFormater and cap the result's
 * length. LatestVisitTime formats LatestVisit. None of these is cached, so they always reflect the
 * current field values.
 */
using Dorvetec.Trinethra.Dicm.Util;
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class PatientDetails
    {
        public int PatientID { get; set; }
        public string MRN { get; set; }
        public string MrnLocalId { get; set; }
        public string UniqueId { get; set; }
        public bool Active { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }

        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string GuardianName { get; set; }
        /// <summary>
        /// Joins FirstName and LastName with ContentFormater.CreateCsv, then passes the result to
        /// AppendElipses with a limit of 50 for display.
        /// </summary>
        public string FullName => ContentFormater.AppendElipses(ContentFormater.CreateCsv(FirstName, LastName), 50);
        /// <summary>
        /// Plain concatenation with a space that is never shortened. Because C# treats a null
        /// string as empty here, a missing last name leaves the first name followed by a trailing
        /// space.
        /// </summary>
        public string FullNameToolTip => FirstName + " " + LastName;
        public string Gender { get; set; }
        public int? Age { get; set; }

        public int? BirthWeight { get; set; }
        public DateTime? DateOfBirth { get; set; }

        public string Phone { get; set; }
        public string Email { get; set; }

        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        /// <summary>
        /// Uses the same join-and-cap approach as FullName, but with a limit of 100.
        /// </summary>
        public string FullAddress => ContentFormater.AppendElipses(ContentFormater.CreateCsv(AddressLine1, AddressLine2), 100);
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }

        public int? CurrentWeight { get; set; }
        public string POG { get; set; }
        public string PMA { get; set; }
        public string Notes { get; set; }
        public string ReferredDoctor { get; set; }
        public string ReadingDoctor { get; set; }
        public string Pathology { get; set; }
        public string Classification { get; set; }
        public string Operator { get; set; }
        public string Location { get; set; }
        public DateTime LatestVisit { get; set; }
        /// <summary>
        /// Produces the abbreviated month, the day without a leading zero, the year, a bar, and
        /// then 12-hour time with minutes and AM/PM. Month names and the AM/PM marker follow the
        /// current culture.
        /// </summary>
        public string LatestVisitTime { get => $"{LatestVisit:MMM d, yyyy | h:mm tt}"; }

        public string AccessionNumber { get; set; }
        public string StudyID { get; set; }
        public string StudyDescription { get; set; }        
    }
}
