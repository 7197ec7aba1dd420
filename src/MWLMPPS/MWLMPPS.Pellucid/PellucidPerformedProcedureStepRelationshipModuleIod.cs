using Pellucid.Dicom;
using Pellucid.Dicom.Iod;

using Pellucid.Dicom.Iod.Modules;
namespace MWLMPPS.Pellucid
{
    /// <summary>
    /// Extends the base relationship module with admission and service-episode attributes read from
    /// and written to the same attribute provider.
    /// </summary>
    public class PellucidPerformedProcedureStepRelationshipModuleIod : PerformedProcedureStepRelationshipModuleIod
    {
        public PellucidPerformedProcedureStepRelationshipModuleIod()
        {
        }

        public PellucidPerformedProcedureStepRelationshipModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }
        /// <summary>
        /// Gets or sets the value of Admission ID in the underlying collection.
        /// </summary>
        public string AdmissionId
        {
            // Only value index 0 is read. An empty string comes back when that value is absent, so
            // callers cannot tell absent from empty.
            get { return base.DicomAttributeProvider[DicomTags.AdmissionId].GetString(0, string.Empty); }
            // Only value index 0 is written.
            set { base.DicomAttributeProvider[DicomTags.AdmissionId].SetString(0, value); }
        }
        /// <summary>
        /// Gets or sets the value of Issuer of Admission ID in the underlying collection.
        /// </summary>
        public string IssuerofAdmissionId
        {
            // Same read rule as AdmissionId: value 0, or an empty string when absent.
            get { return base.DicomAttributeProvider[DicomTags.IssuerOfAdmissionId].GetString(0, string.Empty); }
            set { base.DicomAttributeProvider[DicomTags.IssuerOfAdmissionId].SetString(0, value); }
        }
        /// <summary>
        /// Gets or sets the value of Service Episode ID in the underlying collection.
        /// </summary>
        public string ServiceEpisodeId
        {
            // Same read rule as AdmissionId: value 0, or an empty string when absent.
            get { return base.DicomAttributeProvider[DicomTags.ServiceEpisodeId].GetString(0, string.Empty); }
            set { base.DicomAttributeProvider[DicomTags.ServiceEpisodeId].SetString(0, value); }
        }
        /// <summary>
        /// Gets or sets the value of Issuer of Service Episode ID in the underlying collection.
        /// </summary>
        public string IssuerofServiceEpisodeId
        {
            // Same read rule as AdmissionId: value 0, or an empty string when absent.
            get { return base.DicomAttributeProvider[DicomTags.IssuerOfServiceEpisodeId].GetString(0, string.Empty); }
            set { base.DicomAttributeProvider[DicomTags.IssuerOfServiceEpisodeId].SetString(0, value); }
        }
        /// <summary>
        /// Gets or sets the value of Service Episode Description in the underlying collection.
        /// </summary>
        public string ServiceEpisodeDescription
        {
            get { return base.DicomAttributeProvider[DicomTags.ServiceEpisodeDescription].GetString(0, string.Empty); }
            set { base.DicomAttributeProvider[DicomTags.ServiceEpisodeDescription].SetString(0, value); }
        }
        /// <summary>
        /// Gets or sets the value of ScheduledStepAttributesSequence in the underlying collection. Type 3.
        /// </summary>
        public SequenceIodList<PellucidScheduledStepAttributesSequenceIod> ScheduledStepAttributesSequenceList
        {
            get {
                // Each get builds a new list wrapper. If the attribute is not a DicomAttributeSQ,
                // the `as` cast hands the wrapper null.
                return new SequenceIodList<PellucidScheduledStepAttributesSequenceIod>(base.DicomAttributeProvider[DicomTags.ScheduledStepAttributesSequence] as DicomAttributeSQ);
            }
           
        }
    }

}
