using Newtonsoft.Json;
using System;
using System.Threading;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Patient details
    /// </summary>
    public class PatientDetails
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        public int PatientID { get; set; }

        /// <summary>
        /// ID used to identify within the network
        /// </summary>
        public string MRN { get; set; }

        /// <summary>
        ///  ID used to identify within trinethra
        /// </summary>
        public string MrnLocalId { get; set; }

        /// <summary>
        /// Patient's Aadhaar
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Patient is Avaibale in system or not
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Patient Created Time in local time
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Patient Updated Time in local time
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// Patient prefix
        /// </summary>
        public string Salutation { get; set; }

        /// <summary>
        /// Patient's First Name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Patient's Last Name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Guardian Name
        /// </summary>
        public string GuardianName { get; set; }

        /// <summary>
        /// Patient's First & Last concatenated string
        /// </summary>
        [JsonIgnore]
        public string FullName
        {
            // Computed and left out of JSON by JsonIgnore. Passed through ContentFormater with a
            // limit of 24, while FullNameToolTip gives the plain joined name.
            get
            {
                return ContentFormater.AppendElipses(ContentFormater.CreateCsv(FirstName, LastName), 24);
            }
        }

        /// <summary>
        /// Patient's First & Last concatenated string
        /// </summary>
        [JsonIgnore]
        public string FullNameToolTip
        {
            get
            {
                // Null parts concatenate as empty, so a missing last name leaves a trailing space,
                // as in "First ".
                return FirstName + " " + LastName;
            }
        }

        /// <summary>
        /// Patient's Gender
        /// </summary>
        public string Gender { get; set; }

        /// <summary>
        /// Patient's Age
        /// </summary>
        public int? Age { get; set; }

        /// <summary>
        /// Baby birth weight
        /// </summary>
        public int? BirthWeight { get; set; }

        /// <summary>
        /// Patient's Date Of Birth
        /// </summary>
        public DateTime? DateOfBirth
        {
            // The value is stored in dateOfBirth, and null means no birth date is recorded.
            get
            {
                return dateOfBirth;
            }
            set
            {
                dateOfBirth = value;
            }

        }

        /// <summary>
        /// Contatct Mobile Number
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Email ID
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Address First Line
        /// </summary>
        public string AddressLine1 { get; set; }

        /// <summary>
        /// Address Second Line
        /// </summary>
        public string AddressLine2 { get; set; }

        /// <summary>
        /// First & Second line address
        /// </summary>
        [JsonIgnore]
        public string FullAddress
        {
            get
            {
                // Same pattern as FullName, with a limit of 50 and excluded from JSON.
                return ContentFormater.AppendElipses(ContentFormater.CreateCsv(AddressLine1, AddressLine2), 50);
            }
        }

        /// <summary>
        /// Patient's City
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Patient's State
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Patient's Country
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Patient's Zip
        /// </summary>
        public string Zip { get; set; }

        /// <summary>
        /// Current patient weight
        /// </summary>
        public int? CurrentWeight { get; set; }

        /// <summary>
        /// Sub case the patient is under
        /// </summary>
        public string POG { get; set; }

        /// <summary>
        /// Sub sub case the patient is under
        /// </summary>
        public string PMA { get; set; }

        /// <summary>
        /// Patient notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Referred Doctor
        /// </summary>
        public string ReferredDoctor { get; set; }

        /// <summary>
        /// Reading Doctor
        /// </summary>
        public string ReadingDoctor { get; set; }

        /// <summary>
        /// Pathology
        /// </summary>
        public string Pathology { get; set; }

        /// <summary>
        /// Classification
        /// </summary>
        public string Classification { get; set; }

        /// <summary>
        /// Operator
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Location
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Latest visit of the patient
        /// </summary>
        public DateTime LatestVisit { get; set; }

        /// <summary>
        /// Time string of the latest visit
        /// </summary>
        public string LatestVisitTime
        {
            get
            {
                // Formatted with the current culture as abbreviated month, day, year, then a
                // 12-hour time with AM/PM. This property has no JsonIgnore, so it is serialized
                // along with the rest.
                return string.Format("{0:MMM d, yyyy | h:mm tt}", LatestVisit);
            }
        }

        /// <summary>
        /// Can be used to link the patient visit with external as unique Identity
        /// </summary>
        public string AccessionNumber { get; set; }

        /// <summary>
        /// DICOM Study Id - different for each patient visit
        /// </summary>
        public string StudyID { get; set; }

        /// <summary>
        /// DICOM Study Description - Set as Report Type
        /// </summary>
        public string StudyDescription { get; set; }

        /// <summary>
        /// Latest visit id of this patient
        /// </summary>
        public int LatestVisitId { get; set; }

        public string LatestVisitPath { get; set; }

        /// <summary>
        /// Latest visit image id of this patient
        /// </summary>
        public int LatestImageId { get; set; }

        /// <summary>
        /// Saved Template name against patient visit time
        /// </summary>
        public string SelectedReportTemplate { get; set; }

        /// <summary>
        /// Is patient created from import worklist
        /// </summary>
        public bool FromImportWorklist { get; set; }

        public bool IsEditPatient { get; set; }

        /// <summary>
        /// The backing field for DateOfBirth.
        /// </summary>
        private DateTime? dateOfBirth;

        /// <summary>
        /// A shallow copy. Every member is a string, value type or nullable value, so changing a
        /// property on the copy never changes the original.
        /// </summary>
        public PatientDetails Clone() =>
            (PatientDetails)MemberwiseClone();

        public string AgeType { get; set; }
    }
}
