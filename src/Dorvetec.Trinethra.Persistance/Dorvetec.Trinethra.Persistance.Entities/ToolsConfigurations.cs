/*
 * Holds tool settings as a standalone row: three Boolean switches plus location strings for remote
 * transfer, backup, restore point and audit recordings, with creation and update times. No string
 * carries a length attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class ToolsConfigurations
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID{ get; set; }
        public Boolean IsDICOMServer{ get; set; }
        public Boolean IsDorvetecCare{ get; set; }
        public Boolean IsRemoteTransfer{ get; set; }
        public String RemoteTransferLocation{ get; set; }
        public String BackupLocation{ get; set; }
        public String RestorePoint{ get; set; }
        public String AuditRecordingsLocation{ get; set; }
        public DateTime DateCreated{ get; set; }
        public DateTime DateUpdated{ get; set; }
    }
}
