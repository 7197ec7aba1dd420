/*
 * Entity for a patient record: identifiers, active flag, photo and import flag, plus navigation
 * collections to contact details, visits, worklist entries and personal details.
 */
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Dicm.Persistance
{
    public partial class Patient
    {
        /// <summary>
        /// All four collections start empty, so a new Patient can take child rows before it is
        /// saved.
        /// </summary>
        public Patient()
        {
            this.ContactDetails = new HashSet<ContactDetail>();
            this.PatientVisits = new HashSet<PatientVisit>();
            this.WorklistDetailsEntities = new HashSet<WorklistDetailsEntity>();
            this.PersonalDetails = new HashSet<PersonalDetail>();
        }

        public int PatientID { get; set; }
        public string MRN { get; set; }
        /// <summary>
        /// DbManager.GetPatientActive reads this flag; there, an unknown patient id yields false.
        /// </summary>
        public bool Active { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateUpdated { get; set; }
        public byte[] PatientPhoto { get; set; }
        public bool IsImported { get; set; }
        public string MrnLocalID { get; set; }
        
        public virtual ICollection<ContactDetail> ContactDetails { get; set; }
        public virtual ICollection<PatientVisit> PatientVisits { get; set; }
        public virtual ICollection<WorklistDetailsEntity> WorklistDetailsEntities { get; set; }
        public virtual ICollection<PersonalDetail> PersonalDetails { get; set; }
    }
}
