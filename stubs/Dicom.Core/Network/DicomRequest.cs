// Replacement for fo-dicom 4 (namespace Dicom.Network): DIMSE requests with their response handlers, responses
// and statuses, built on the Pellucid.Dicom core's DicomMessage.
using System;
using System.IO;
using Core = Pellucid.Dicom;

namespace Dicom.Network
{
    public enum DicomPriority : ushort
    {
        Medium = 0x0000,
        High = 0x0001,
        Low = 0x0002
    }

    public enum DicomQueryRetrieveLevel
    {
        Patient,
        Study,
        Series,
        Image,
        Worklist
    }

    public enum DicomState
    {
        Success,
        Cancel,
        Pending,
        Warning,
        Failure
    }

    public sealed class DicomStatus
    {
        internal DicomStatus(Core.Network.DicomStatus status)
        {
            Code = status.Code;
            State = (DicomState)status.Status;
            Description = status.Description;
        }

        public ushort Code { get; }

        public DicomState State { get; }

        public string Description { get; }

        /// <summary>The status text: "Success", "Pending", "Warning", "Failure" or "Cancel".</summary>
        public override string ToString()
        {
            return Description;
        }
    }

    public abstract class DicomResponse
    {
        internal DicomResponse(Core.DicomMessage message)
        {
            Status = new DicomStatus(message.Status);
            HasDataset = message.HasDataSet && message.DataSet.Count > 0;
            Dataset = HasDataset ? new DicomDataset(message.DataSet) : null;
        }

        public DicomStatus Status { get; }

        public bool HasDataset { get; }

        public DicomDataset Dataset { get; }
    }

    public abstract class DicomRequest
    {
        internal DicomRequest(Core.DicomCommandField command, string sopClassUid, DicomPriority priority)
        {
            Command = command;
            SopClassUid = sopClassUid;
            Priority = priority;
        }

        public DicomDataset Dataset { get; set; }

        internal Core.DicomCommandField Command { get; }

        internal string SopClassUid { get; }

        internal DicomPriority Priority { get; }

        /// <summary>Transfer syntaxes proposed for the request's SOP class, in order of preference.</summary>
        internal virtual Core.TransferSyntax[] TransferSyntaxes
        {
            get { return new[] { Core.TransferSyntax.ExplicitVrLittleEndian, Core.TransferSyntax.ImplicitVrLittleEndian }; }
        }

        /// <summary>The DIMSE request message with this request's message id.</summary>
        internal virtual Core.DicomMessage ToMessage(ushort messageId)
        {
            var message = new Core.DicomMessage(null, Dataset == null ? null : Dataset.Attributes);
            message.CommandField = Command;
            message.MessageId = messageId;
            message.AffectedSopClassUid = SopClassUid;
            if (Command != Core.DicomCommandField.CEchoRequest)
            {
                message.CommandSet[Core.DicomTags.Priority].SetUInt16(0, (ushort)Priority);
            }
            return message;
        }

        /// <summary>Hands a response to the request's handler.</summary>
        internal abstract void PostResponse(Core.DicomMessage response);
    }

    public class DicomCEchoResponse : DicomResponse
    {
        internal DicomCEchoResponse(Core.DicomMessage message)
            : base(message)
        {
        }
    }

    public class DicomCEchoRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCEchoRequest request, DicomCEchoResponse response);

        public DicomCEchoRequest()
            : base(Core.DicomCommandField.CEchoRequest, DicomUID.Verification.UID, DicomPriority.Medium)
        {
        }

        public ResponseDelegate OnResponseReceived { get; set; }

        internal override Core.TransferSyntax[] TransferSyntaxes
        {
            get { return new[] { Core.TransferSyntax.ImplicitVrLittleEndian }; }
        }

        internal override void PostResponse(Core.DicomMessage response)
        {
            OnResponseReceived?.Invoke(this, new DicomCEchoResponse(response));
        }
    }

    public class DicomCStoreResponse : DicomResponse
    {
        internal DicomCStoreResponse(Core.DicomMessage message)
            : base(message)
        {
        }
    }

    public class DicomCStoreRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCStoreRequest request, DicomCStoreResponse response);

        /// <summary>Reads a Part-10 file (preamble, "DICM", file meta group, then the data set).</summary>
        public DicomCStoreRequest(string fileName)
            : this(ReadFile(fileName))
        {
        }

        private DicomCStoreRequest(Tuple<Core.DicomAttributeCollection, Core.DicomAttributeCollection> file)
            : base(Core.DicomCommandField.CStoreRequest, file.Item1[Core.DicomTags.MediaStorageSopClassUid].GetString(0, string.Empty), DicomPriority.Medium)
        {
            SopInstanceUid = file.Item1[Core.DicomTags.MediaStorageSopInstanceUid].GetString(0, string.Empty);
            FileTransferSyntax = Core.TransferSyntax.GetTransferSyntax(file.Item1[Core.DicomTags.TransferSyntaxUid].GetString(0, string.Empty));
            Dataset = new DicomDataset(file.Item2);
        }

        public ResponseDelegate OnResponseReceived { get; set; }

        public string SopInstanceUid { get; }

        internal Core.TransferSyntax FileTransferSyntax { get; }

        internal override Core.TransferSyntax[] TransferSyntaxes
        {
            get
            {
                return FileTransferSyntax == null || FileTransferSyntax == Core.TransferSyntax.ImplicitVrLittleEndian
                    ? new[] { Core.TransferSyntax.ImplicitVrLittleEndian }
                    : new[] { FileTransferSyntax, Core.TransferSyntax.ImplicitVrLittleEndian };
            }
        }

        internal override Core.DicomMessage ToMessage(ushort messageId)
        {
            Core.DicomMessage message = base.ToMessage(messageId);
            message.CommandSet[Core.DicomTags.AffectedSopInstanceUid].SetStringValue(SopInstanceUid);
            return message;
        }

        internal override void PostResponse(Core.DicomMessage response)
        {
            OnResponseReceived?.Invoke(this, new DicomCStoreResponse(response));
        }

        private static Tuple<Core.DicomAttributeCollection, Core.DicomAttributeCollection> ReadFile(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length < 132 || data[128] != 'D' || data[129] != 'I' || data[130] != 'C' || data[131] != 'M')
            {
                throw new InvalidDataException(fileName + " is not a DICOM Part-10 file");
            }
            var meta = new Core.DicomAttributeCollection();
            int offset = Core.DicomCodec.Read(data, 132, data.Length, meta, Core.TransferSyntax.ExplicitVrLittleEndian, 0x00030000);
            string syntaxUid = meta[Core.DicomTags.TransferSyntaxUid].GetString(0, string.Empty);
            Core.TransferSyntax syntax = Core.TransferSyntax.GetTransferSyntax(syntaxUid);
            if (syntax == null)
            {
                throw new NotSupportedException("Transfer syntax " + syntaxUid + " of " + fileName + " is not supported");
            }
            var dataSet = new Core.DicomAttributeCollection();
            Core.DicomCodec.Read(data, offset, data.Length, dataSet, syntax);
            return Tuple.Create(meta, dataSet);
        }
    }

    public class DicomCFindResponse : DicomResponse
    {
        internal DicomCFindResponse(Core.DicomMessage message)
            : base(message)
        {
        }
    }

    public class DicomCFindRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCFindRequest request, DicomCFindResponse response);

        /// <summary>A Study Root query (Patient Root for the patient level) with QueryRetrieveLevel set.</summary>
        public DicomCFindRequest(DicomQueryRetrieveLevel level, DicomPriority priority = DicomPriority.Medium)
            : base(Core.DicomCommandField.CFindRequest, level == DicomQueryRetrieveLevel.Patient ? Core.SopClass.PatientRootQueryRetrieveInformationModelFind.Uid : DicomUID.StudyRootQueryRetrieveInformationModelFind.UID, priority)
        {
            Dataset = new DicomDataset();
            // This stub sends a Worklist-level query under the Study Root find SOP class, with
            // QueryRetrieveLevel set to "WORKLIST". fo-dicom uses the Modality Worklist find SOP
            // class for that level and sets no QueryRetrieveLevel.
            Dataset.AddOrUpdate(DicomTag.QueryRetrieveLevel, level.ToString().ToUpperInvariant());
        }

        public DicomCFindRequest(DicomUID sopClassUid, DicomPriority priority = DicomPriority.Medium)
            : base(Core.DicomCommandField.CFindRequest, sopClassUid.UID, priority)
        {
            Dataset = new DicomDataset();
        }

        public ResponseDelegate OnResponseReceived { get; set; }

        internal override void PostResponse(Core.DicomMessage response)
        {
            OnResponseReceived?.Invoke(this, new DicomCFindResponse(response));
        }
    }
}
