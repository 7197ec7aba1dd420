// Replacement for Pellucid.Dicom (ClearCanvas API shape): the command fields of C-STORE, C-FIND and C-MOVE messages.
namespace Pellucid.Dicom
{
    public partial class DicomMessage
    {
        public string AffectedSopInstanceUid
        {
            get { return CommandSet[DicomTags.AffectedSopInstanceUid].GetString(0, string.Empty); }
            set { CommandSet[DicomTags.AffectedSopInstanceUid].SetStringValue(value); }
        }

        public string MoveDestination
        {
            get { return CommandSet[DicomTags.MoveDestination].GetString(0, string.Empty); }
            set { CommandSet[DicomTags.MoveDestination].SetStringValue(value); }
        }

        public DicomPriority Priority
        {
            get { return (DicomPriority)CommandSet[DicomTags.Priority].GetUInt16(0, 0); }
            set { CommandSet[DicomTags.Priority].SetUInt16(0, (ushort)value); }
        }

        /// <summary>A response to this request: command field, message id, SOP class (and instance) and status.</summary>
        public DicomMessage CreateResponse(DicomCommandField field, Network.DicomStatus status)
        {
            var response = new DicomMessage();
            response.CommandField = field;
            response.MessageIdBeingRespondedTo = MessageId;
            response.AffectedSopClassUid = AffectedSopClassUid;
            if (CommandSet.Contains(DicomTags.AffectedSopInstanceUid))
            {
                response.AffectedSopInstanceUid = AffectedSopInstanceUid;
            }
            response.Status = status;
            return response;
        }
    }
}
