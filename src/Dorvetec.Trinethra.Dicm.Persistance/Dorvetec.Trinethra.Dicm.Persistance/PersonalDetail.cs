/*
 * Entity for a patient's personal data: name, gender, age, birth date and weight, a parent name,
 * and an identity document type and number. It links to one Patient by PatientID.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class PersonalDetail
    {
        public int InfoID { get; set; }
        public int PatientID { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// Age and DateOfBirth are separate nullable columns, so either can be present without the
        /// other.
        /// </summary>
        public Nullable<int> Age { get; set; }
        public Nullable<System.DateTime> DateOfBirth { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
        public Nullable<int> BirthWeight { get; set; }
        public string IdProffType { get; set; }
        public string IdProffNumber { get; set; }
        public string ParentName { get; set; }

        public virtual Patient Patient { get; set; }
    }
}
