using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Macros;
using Pellucid.Dicom.Iod.Modules;
using Pellucid.Dicom.Iod.Sequences;

namespace MWLMPPS.Pellucid
{
    /// <summary>
    /// Code sequence item of the Scheduled Protocol Code Sequence (also added to the Requested Procedure Code Sequence)
    /// </summary>
    public class PellucidCodeSeqSchemMacros : PellucidCodeSequenceMacros
    {
        public PellucidCodeSeqSchemMacros()
        {
        }

        public PellucidCodeSeqSchemMacros(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }
    }

    /// <summary>
    /// Code sequence item of the Requested Procedure Code Sequence
    /// </summary>
    public class PellucidCodeSequenceMacros : CodeSequenceMacro
    {
        public PellucidCodeSequenceMacros()
        {
        }

        public PellucidCodeSequenceMacros(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }
    }

    /// <summary>
    /// Referenced SOP item (Referenced Patient / Study Sequence) with the visit's current patient location
    /// </summary>
    public class PellucidReferencedPatientSequenceMacro : SequenceIodBase
    {
        public PellucidReferencedPatientSequenceMacro()
        {
        }

        public PellucidReferencedPatientSequenceMacro(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        /// <summary>[(0038,0300)] Current Patient Location</summary>
        public string CurrentPatientLocation
        {
            get { return DicomAttributeProvider[DicomTags.CurrentPatientLocation].GetString(0, string.Empty); }
            set { DicomAttributeProvider[DicomTags.CurrentPatientLocation].SetStringValue(value); }
        }
    }

    /// <summary>
    /// Scheduled Step Attributes Sequence item of the MPPS
    /// </summary>
    public class PellucidScheduledStepAttributesSequenceIod : ScheduledStepAttributesSequenceIod
    {
        public PellucidScheduledStepAttributesSequenceIod()
        {
        }

        public PellucidScheduledStepAttributesSequenceIod(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }
    }

    /// <summary>
    /// Performed Procedure Step Information Module of the MPPS
    /// </summary>
    public class PellucidPerformedProcedureStepInformationModuleIod : PerformedProcedureStepInformationModuleIod
    {
        public PellucidPerformedProcedureStepInformationModuleIod()
        {
        }

        public PellucidPerformedProcedureStepInformationModuleIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }
    }

    /// <summary>
    /// The MPPS attributes sent by N-SET
    /// </summary>
    public class PellucidMPPSNSetIod : PellucidModalityPerformedProcedureStepIod
    {
        public PellucidMPPSNSetIod()
        {
        }

        public PellucidMPPSNSetIod(IDicomAttributeProvider dicomAttributeProvider)
            : base(dicomAttributeProvider)
        {
        }
    }
}
