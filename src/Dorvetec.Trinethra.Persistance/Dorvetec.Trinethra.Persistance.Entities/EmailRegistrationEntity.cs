/*
 * EF entity for a mail account: the address, its app password and the SMTP server name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class EmailRegistrationEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Without a Column type, these map to the default Unicode string type at the given length,
        /// unlike the varchar columns elsewhere.
        /// </summary>
        [StringLength(100)]
        public string EmailAddress { get; set; }

        [StringLength(200)]
        public string AppPassword { get; set; }

        [StringLength(100)]
        public string SmtpServer { get; set; }
    }
}
