/*
 * Holds a patient's name, identity-document and birth details in one row keyed by InfoID. The row
 * links to Patient through PatientID and the PatientIDPF navigation. Text columns are non-Unicode
 * VARCHAR with the length caps listed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class PersonalDetails
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int InfoID{ get; set; }
        public int PatientID{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string Salutation{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string FirstName{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string LastName{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(10)]
        public string Gender{ get; set; }
        /// <summary>
        /// Age and DateOfBirth are both optional and stored independently. Nothing here derives one
        /// from the other, so code that sets one has to keep the other consistent.
        /// </summary>
        public int? Age { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public DateTime DateCreated{ get; set; }
        public DateTime DateUpdated{ get; set; }
        public int? BirthWeight { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string IdProffType { get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string IdProffNumber{ get; set; }
        [Column(TypeName = "VARCHAR"), StringLength(200)]
        public string ParentName{ get; set; }

        [ForeignKey("PatientID")]
        public Patient PatientIDPF{ get; set; }
    }
}
