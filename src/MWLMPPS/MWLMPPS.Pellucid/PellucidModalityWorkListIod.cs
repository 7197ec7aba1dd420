using Pellucid.Dicom;
using Pellucid.Dicom.Iod.Iods;
using Pellucid.Dicom.Iod.Modules;

namespace MWLMPPS.Pellucid
{
    /// <summary>
    /// The Modality Worklist query (C-FIND identifier) and the modules it is filled through
    /// </summary>
    public class PellucidModalityWorkListIod : ModalityWorklistIod
    {
        /// <summary>
        /// Constructor: the identifier is a sequence item so that the sequence-item views share it
        /// </summary>
        public PellucidModalityWorkListIod()
            : base(new DicomSequenceItem())
        {
        }

        /// <summary>Imaging Service Request Module</summary>
        public ImagingServiceRequestModule ImagingServiceRequestModule
        {
            get { return GetModuleIod<ImagingServiceRequestModule>(); }
        }

        /// <summary>Patient Medical Module</summary>
        public PellucidPatientMedicalModule PellucidPatientMedicalModule
        {
            get { return new PellucidPatientMedicalModule((DicomAttributeCollection)DicomAttributeProvider); }
        }

        /// <summary>Scheduled Procedure Step Module</summary>
        public ScheduledProcedureStepModuleIod PellucidScheduledProcedureStepModule
        {
            get { return GetModuleIod<ScheduledProcedureStepModuleIod>(); }
        }

        /// <summary>Patient Identification Module</summary>
        public PellucidPatientIdentificationModuleIod PatientIdentificationModule
        {
            get { return GetModuleIod<PellucidPatientIdentificationModuleIod>(); }
        }

        /// <summary>Requested Procedure Module</summary>
        public PellucidRequestedProcedureStudySequence PellucidRequestedProcedureStudySequence
        {
            get { return new PellucidRequestedProcedureStudySequence((DicomSequenceItem)DicomAttributeProvider); }
        }

        /// <summary>Visit Relationship Module</summary>
        public PellucidVisitRelationshipIod VisitRelationshipIod
        {
            get { return new PellucidVisitRelationshipIod((DicomSequenceItem)DicomAttributeProvider); }
        }
    }
}
