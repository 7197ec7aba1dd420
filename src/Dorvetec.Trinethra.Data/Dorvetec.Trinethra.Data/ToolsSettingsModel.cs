/*
 * Holds tool settings: transfer, backup, restore and audit locations as strings, flags for remote
 * transfer and a DICOM server, a nested DICOM configuration and timestamps. Clone is shallow, so
 * the copy shares the same DicomConfigurationModel instance as the original.
 */
using System;

namespace Dorvetec.Trinethra.Data
{
    public class ToolsSettingsModel
    {
        public int ToolsSettingsID { get; set; }
        public bool IsDorvetecCare { get; set; }// this represents DorvetecCare
        public bool IsRemoteTransfer { get; set; }
        public string RemoteTransferLocation { get; set; }
        public string BackupLocation { get; set; }
        public string RestorePoint { get; set; }
        public bool IsDicomServer { get; set; }
        public string AuditRecordingsLocation { get; set; }
        public DicomConfigurationModel DicomConfiguration { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public ToolsSettingsModel Clone()
        {
            return (ToolsSettingsModel)this.MemberwiseClone();
        }
    }
}
