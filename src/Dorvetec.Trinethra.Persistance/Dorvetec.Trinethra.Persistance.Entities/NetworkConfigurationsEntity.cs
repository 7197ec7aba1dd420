/*
 * EF entity storing one network configuration: text of any length, an integer type code, and
 * creation and update times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class NetworkConfigurationsEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int NetworkConfigurationID { get; set; }

        [Column(TypeName = "VARCHAR"), MaxLength]
        public string ConfigurationValue { get; set; }

        public int ConfigurationType { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}
