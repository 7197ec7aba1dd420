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

        public string DeviceSerialNo { get; set; }

        [StringLength(50)]
        public string OwnerEmail { get; set; }

        [StringLength(50)]
        public string OwnerMobile { get; set; }
    }
}
