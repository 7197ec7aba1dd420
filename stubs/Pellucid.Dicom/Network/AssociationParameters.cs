// Replacement for Pellucid.Dicom.Network (ClearCanvas API shape): association parameters and presentation contexts.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Pellucid.Dicom.Network
{
    public enum DicomPresContextResult : byte
    {
        Proposed = 0xFF,
        Accept = 0,
        RejectUser = 1,
        RejectNoReason = 2,
        RejectAbstractSyntaxNotSupported = 3,
        RejectTransferSyntaxesNotSupported = 4
    }

    public class DicomPresContext
    {
        public DicomPresContext(byte id, SopClass abstractSyntax)
        {
            ID = id;
            AbstractSyntax = abstractSyntax;
            Result = DicomPresContextResult.Proposed;
        }

        public byte ID { get; }

        public SopClass AbstractSyntax { get; }

        public List<TransferSyntax> ProposedTransferSyntaxes { get; } = new List<TransferSyntax>();

        /// <summary>Transfer syntax UIDs proposed that this library does not encode (kept to answer them).</summary>
        public List<string> OtherTransferSyntaxUids { get; } = new List<string>();

        public TransferSyntax AcceptedTransferSyntax { get; set; }

        public DicomPresContextResult Result { get; set; }
    }

    public class AssociationParameters
    {
        public const string ApplicationContextName = "1.2.840.10008.3.1.1.1";

        private readonly SortedList<byte, DicomPresContext> contexts = new SortedList<byte, DicomPresContext>();

        public AssociationParameters(string callingAE, string calledAE, IPEndPoint remoteEndPoint)
        {
            CallingAE = callingAE;
            CalledAE = calledAE;
            RemoteEndPoint = remoteEndPoint;
        }

        public string CallingAE { get; set; }

        public string CalledAE { get; set; }

        public IPEndPoint RemoteEndPoint { get; set; }

        public uint LocalMaxPduLength { get; set; } = 65536;

        /// <summary>Largest PDU the peer takes (0: no limit), from its A-ASSOCIATE PDU.</summary>
        public uint RemoteMaxPduLength { get; set; }

        public string ImplementationClassUid { get; set; } = "2.25.13684466006279396484281733603949907626";

        public string ImplementationVersion { get; set; } = "PELLUCID_1_0";

        public string RemoteImplementationClassUid { get; set; }

        public string RemoteImplementationVersion { get; set; }

        public int ConnectTimeout { get; set; } = 10000;

        public int ReadTimeout { get; set; } = 30000;

        public int WriteTimeout { get; set; } = 30000;

        public byte AddPresentationContext(SopClass abstractSyntax)
        {
            byte id = (byte)(contexts.Count == 0 ? 1 : contexts.Keys.Max() + 2);
            contexts.Add(id, new DicomPresContext(id, abstractSyntax));
            return id;
        }

        /// <summary>Adds a context with the peer's id (as an A-ASSOCIATE-RQ proposes it).</summary>
        public DicomPresContext AddPresentationContext(byte id, SopClass abstractSyntax)
        {
            var context = new DicomPresContext(id, abstractSyntax);
            contexts[id] = context;
            return context;
        }

        public void AddTransferSyntax(byte pcid, TransferSyntax syntax)
        {
            contexts[pcid].ProposedTransferSyntaxes.Add(syntax);
        }

        /// <summary>The id of the first context for the SOP class, 0 when there is none.</summary>
        public byte FindAbstractSyntax(SopClass abstractSyntax)
        {
            DicomPresContext found = contexts.Values.FirstOrDefault(c => c.AbstractSyntax.Uid == abstractSyntax.Uid);
            return found == null ? (byte)0 : found.ID;
        }

        /// <summary>The id of an accepted context for the SOP class, 0 when there is none.</summary>
        public byte FindAcceptedAbstractSyntax(SopClass abstractSyntax)
        {
            DicomPresContext found = contexts.Values.FirstOrDefault(c => c.AbstractSyntax.Uid == abstractSyntax.Uid && c.Result == DicomPresContextResult.Accept);
            return found == null ? (byte)0 : found.ID;
        }

        public DicomPresContext GetPresentationContext(byte pcid)
        {
            DicomPresContext context;
            return contexts.TryGetValue(pcid, out context) ? context : null;
        }

        public IList<DicomPresContext> GetPresentationContexts()
        {
            return contexts.Values;
        }
    }

    public class ClientAssociationParameters : AssociationParameters
    {
        public ClientAssociationParameters(string callingAE, string calledAE, IPEndPoint remoteEndPoint)
            : base(callingAE, calledAE, remoteEndPoint)
        {
        }
    }
}
