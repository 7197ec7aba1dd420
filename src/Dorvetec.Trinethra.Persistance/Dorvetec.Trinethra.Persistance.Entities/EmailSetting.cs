/*
 * EF entity for mail settings: the provider name, the subject and body used for patient mails, and
 * the Gmail client id and secret.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class EmailSetting
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmailSettingsID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string Provider { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(200)]
        public string PatientMailSubject { get; set; }

        /// <summary>
        /// MaxLength with VARCHAR maps to varchar(max), so the body has no practical length cap.
        /// </summary>
        [Column(TypeName = "VARCHAR"), MaxLength]
        public string PatientMailBody { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string GmailSecretID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string GmailClientID { get; set; }
    }
}
