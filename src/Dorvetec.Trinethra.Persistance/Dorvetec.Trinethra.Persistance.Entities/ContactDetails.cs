/*
 * Stores a patient's contact record: phone numbers, email and postal address, each held as VARCHAR
 * with a fixed maximum length. The database generates ContactID, and PatientID holds the key of
 * the owning Patient through the PatientIDFK navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class ContactDetails
    {
        /// <summary>
        /// The database assigns this identity key on insert, so a new entity can leave it at 0 and
        /// read the generated value back after saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ContactID { get; set; }
        public int PatientID { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(20)]
        public string Mobile { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(20)]
        public string Phone { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(150)]
        public string Email { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(200)]
        public string AddressLine1 { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(200)]
        public string AddressLine2 { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(200)]
        public string City { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(100)]
        public string State { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(100)]
        public string Country { get; set; }
        [Column(TypeName = "VARCHAR")]
        [StringLength(50)]
        public string Zip { get; set; }
        /// <summary>
        /// ForeignKey binds this navigation to PatientID, and because PatientID is a non-nullable
        /// int, every contact row must reference a patient.
        /// </summary>
        [ForeignKey("PatientID")]
        public Patient PatientIDFK { get; set; }
        /// <summary>
        /// Neither timestamp is set in this class, and an unassigned DateTime holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
