// Replacement for Pellucid.Dicom (ClearCanvas API shape): a DIMSE message (command set + data set) and its statuses.
using System.IO;
using Pellucid.Dicom.Network;

namespace Pellucid.Dicom
{
    public enum DicomCommandField : ushort
    {
        CStoreRequest = 0x0001,
        CStoreResponse = 0x8001,
        CGetRequest = 0x0010,
        CGetResponse = 0x8010,
        CFindRequest = 0x0020,
        CFindResponse = 0x8020,
        CMoveRequest = 0x0021,
        CMoveResponse = 0x8021,
        CEchoRequest = 0x0030,
        CEchoResponse = 0x8030,
        NEventReportRequest = 0x0100,
        NEventReportResponse = 0x8100,
        NGetRequest = 0x0110,
        NGetResponse = 0x8110,
        NSetRequest = 0x0120,
        NSetResponse = 0x8120,
        NActionRequest = 0x0130,
        NActionResponse = 0x8130,
        NCreateRequest = 0x0140,
        NCreateResponse = 0x8140,
        NDeleteRequest = 0x0150,
        NDeleteResponse = 0x8150,
        CCancelRequest = 0x0FFF
    }

    public enum DicomPriority : ushort
    {
        Medium = 0x0000,
        High = 0x0001,
        Low = 0x0002
    }

    /// <summary>A DIMSE message. The command set is always sent in implicit VR little endian.</summary>
    public partial class DicomMessage
    {
        private const ushort NoDataSet = 0x0101;

        public DicomMessage()
            : this(new DicomAttributeCollection(), new DicomAttributeCollection())
        {
        }

        public DicomMessage(DicomAttributeCollection command, DicomAttributeCollection dataSet)
        {
            CommandSet = command ?? new DicomAttributeCollection();
            DataSet = dataSet ?? new DicomAttributeCollection();
        }

        public DicomAttributeCollection CommandSet { get; }

        public DicomAttributeCollection DataSet { get; }

        public DicomCommandField CommandField
        {
            get { return (DicomCommandField)CommandSet[DicomTags.CommandField].GetUInt16(0, 0); }
            set { CommandSet[DicomTags.CommandField].SetUInt16(0, (ushort)value); }
        }

        public ushort MessageId
        {
            get { return CommandSet[DicomTags.MessageId].GetUInt16(0, 0); }
            set { CommandSet[DicomTags.MessageId].SetUInt16(0, value); }
        }

        public ushort MessageIdBeingRespondedTo
        {
            get { return CommandSet[DicomTags.MessageIdBeingRespondedTo].GetUInt16(0, 0); }
            set { CommandSet[DicomTags.MessageIdBeingRespondedTo].SetUInt16(0, value); }
        }

        public string AffectedSopClassUid
        {
            get { return CommandSet[DicomTags.AffectedSopClassUid].GetString(0, string.Empty); }
            set { CommandSet[DicomTags.AffectedSopClassUid].SetStringValue(value); }
        }

        public DicomStatus Status
        {
            get { return DicomStatus.Lookup(CommandSet[DicomTags.Status].GetUInt16(0, 0)); }
            set { CommandSet[DicomTags.Status].SetUInt16(0, value.Code); }
        }

        /// <summary>True when CommandDataSetType says a data set follows the command.</summary>
        public bool HasDataSet
        {
            get { return CommandSet[DicomTags.CommandDataSetType].GetUInt16(0, NoDataSet) != NoDataSet; }
        }

        /// <summary>Encodes the command set, with CommandGroupLength and CommandDataSetType set.</summary>
        public byte[] EncodeCommand()
        {
            CommandSet.RemoveAttribute(DicomTags.CommandGroupLength);
            if (!CommandSet.Contains(DicomTags.CommandDataSetType) || DataSet.Count > 0)
            {
                CommandSet[DicomTags.CommandDataSetType].SetUInt16(0, DataSet.Count > 0 ? (ushort)0x0000 : NoDataSet);
            }
            byte[] body = DicomCodec.Encode(CommandSet, TransferSyntax.ImplicitVrLittleEndian);
            var groupLength = new DicomAttributeCollection();
            groupLength[DicomTags.CommandGroupLength].SetUInt32(0, (uint)body.Length);
            using (var stream = new MemoryStream())
            {
                DicomCodec.Write(stream, groupLength, TransferSyntax.ImplicitVrLittleEndian);
                stream.Write(body, 0, body.Length);
                return stream.ToArray();
            }
        }

        public override string ToString()
        {
            return CommandField + " " + MessageId;
        }
    }
}
