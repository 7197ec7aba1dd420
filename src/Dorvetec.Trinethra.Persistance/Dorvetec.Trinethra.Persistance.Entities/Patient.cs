/*
 * EF entity for a patient: the MRN, an active flag, creation and update times, an optional photo,
 * an import flag and MrnLocalID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class Patient
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PatientID { get; set; }

        /// <summary>
        /// The unique index stops two patients from sharing an MRN, so inserting a duplicate fails
        /// in the database; the MRN is capped at 20 varchar characters.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(20)]
        [Index(IsUnique = true)]
        public string MRN { get; set; }

        public bool Active { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }

        public byte[] PatientPhoto { get; set; }

        public bool IsImported { get; set; }

        public string MrnLocalID { get; set; }
    }
}
