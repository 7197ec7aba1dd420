// Replacement for Pellucid.Dicom (ClearCanvas API shape): the command fields of the normalized (N-) services and
// C-FIND, and the SOP classes of the modality worklist and MPPS.
namespace Pellucid.Dicom
{
    public partial class DicomMessage
    {
        public string RequestedSopClassUid
        {
            get { return CommandSet[DicomTags.RequestedSopClassUid].GetString(0, string.Empty); }
            set { CommandSet[DicomTags.RequestedSopClassUid].SetStringValue(value); }
        }

        public string RequestedSopInstanceUid
        {
            get { return CommandSet[DicomTags.RequestedSopInstanceUid].GetString(0, string.Empty); }
            set { CommandSet[DicomTags.RequestedSopInstanceUid].SetStringValue(value); }
        }
    }

    public partial class SopClass
    {
        public static readonly SopClass ModalityPerformedProcedureStepSopClass = Register("Modality Performed Procedure Step SOP Class", "1.2.840.10008.3.1.2.3.3");
    }
}
