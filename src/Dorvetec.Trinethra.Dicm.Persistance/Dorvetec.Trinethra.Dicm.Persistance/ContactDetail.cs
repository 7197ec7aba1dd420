/*
 * Entity for one contact row of a patient: phone numbers, email and postal address, linked to a
 * Patient by PatientID and the Patient navigation property. Patient.ContactDetails is the other
 * side, so one patient can have several such rows.
 */
using System;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class ContactDetail
    {
        public int ContactID { get; set; }
        public int PatientID { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
    
        public virtual Patient Patient { get; set; }
    }
}
