// Replacement for fo-dicom 4 (namespace Dicom.Network.Client): the DicomClient. It queues requests, then SendAsync
// opens one association (over TLS when asked), proposes a presentation context per SOP class, sends the requests
// one after another, hands every response to its request and releases. Upper-layer PDUs and DIMSE encoding come
// from the Pellucid.Dicom core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dicom.Network.Client.EventArguments;
using Core = Pellucid.Dicom;
using CoreNetwork = Pellucid.Dicom.Network;

namespace Dicom.Network.Client.EventArguments
{
    /// <summary>
    /// Carries no data here, whereas fo-dicom's AssociationAcceptedEventArgs exposes the accepted
    /// association.
    /// </summary>
    public class AssociationAcceptedEventArgs : EventArgs
    {
    }

    public class AssociationRejectedEventArgs : EventArgs
    {
        /// <summary>
        /// The reject codes stay as raw bytes from the A-ASSOCIATE-RJ body, where fo-dicom uses its
        /// DicomRejectResult, DicomRejectSource and DicomRejectReason enums.
        /// </summary>
        public AssociationRejectedEventArgs(byte result, byte source, byte reason)
        {
            Result = result;
            Source = source;
            Reason = reason;
        }

        public byte Result { get; }

        public byte Source { get; }

        public byte Reason { get; }
    }
}

namespace Dicom.Network.Client
{
    public class DicomClient
    {
        private readonly List<DicomRequest> requests = new List<DicomRequest>();
        private int messageId;

        public DicomClient(string host, int port, bool useTls, string callingAe, string calledAe,
                           int associationRequestTimeoutInMs, int associationReleaseTimeoutInMs, int associationLingerTimeoutInMs)
        {
            Host = host;
            Port = port;
            UseTls = useTls;
            CallingAe = callingAe;
            CalledAe = calledAe;
            AssociationRequestTimeoutInMs = associationRequestTimeoutInMs;
            AssociationReleaseTimeoutInMs = associationReleaseTimeoutInMs;
            AssociationLingerTimeoutInMs = associationLingerTimeoutInMs;
        }

        public event EventHandler<AssociationAcceptedEventArgs> AssociationAccepted;

        public event EventHandler<AssociationRejectedEventArgs> AssociationRejected;

        public event EventHandler AssociationReleased;

        public string Host { get; }

        public int Port { get; }

        public bool UseTls { get; }

        public string CallingAe { get; }

        public string CalledAe { get; }

        public int AssociationRequestTimeoutInMs { get; }

        public int AssociationReleaseTimeoutInMs { get; }

        /// <summary>Kept for the API; the association is released as soon as the queue is empty.</summary>
        public int AssociationLingerTimeoutInMs { get; }

        /// <summary>Asynchronous operations window asked for; operations are performed one after another.</summary>
        public int AsyncInvoked { get; private set; } = 1;

        public int AsyncPerformed { get; private set; } = 1;

        /// <summary>
        /// Only stores the window: Negotiate never puts it in the association request, unlike
        /// fo-dicom, which proposes it to the peer during negotiation.
        /// </summary>
        public void NegotiateAsyncOps(int invoked = 0, int performed = 0)
        {
            AsyncInvoked = invoked;
            AsyncPerformed = performed;
        }

        public Task AddRequestAsync(DicomRequest request)
        {
            lock (requests)
            {
                requests.Add(request);
            }
            return Task.FromResult(0);
        }

        public Task AddRequestsAsync(IEnumerable<DicomRequest> dicomRequests)
        {
            lock (requests)
            {
                requests.AddRange(dicomRequests);
            }
            return Task.FromResult(0);
        }

        /// <summary>Sends every queued request. Throws when the peer cannot be reached, rejects or aborts the
        /// association, the TLS handshake fails, or no context for a request's SOP class is accepted.</summary>
        public Task SendAsync()
        {
            DicomRequest[] queued;
            lock (requests)
            {
                queued = requests.ToArray();
                requests.Clear();
            }
            return queued.Length == 0 ? Task.FromResult(0) : Task.Run(() => Send(queued));
        }

        private void Send(DicomRequest[] queued)
        {
            var endPoint = CoreNetwork.DicomAssociation.ResolveEndPoint(Host, Port);
            using (var client = new TcpClient(endPoint.AddressFamily))
            {
                try
                {
                    if (!client.ConnectAsync(endPoint.Address, endPoint.Port).Wait(AssociationRequestTimeoutInMs))
                    {
                        throw new TimeoutException("No connection to " + endPoint + " within the timeout");
                    }
                }
                catch (AggregateException ex)
                {
                    throw ex.InnerException;
                }
                client.ReceiveTimeout = AssociationRequestTimeoutInMs;
                Stream stream = client.GetStream();
                if (UseTls)
                {
                    var ssl = new SslStream(stream, false, (sender, certificate, chain, errors) => errors == SslPolicyErrors.None);
                    ssl.AuthenticateAsClient(Host);
                    stream = ssl;
                }
                using (stream)
                {
                    var parameters = Negotiate(stream, queued);
                    client.ReceiveTimeout = parameters.ReadTimeout;
                    foreach (DicomRequest request in queued)
                    {
                        byte pcid = parameters.FindAcceptedAbstractSyntax(Core.SopClass.GetSopClass(request.SopClassUid));
                        if (pcid == 0)
                        {
                            CoreNetwork.Pdu.WriteAbort(stream, 0, 0);
                            throw new CoreNetwork.DicomNetworkException("The peer accepted no presentation context for " + request.SopClassUid);
                        }
                        Core.DicomMessage message = request.ToMessage((ushort)++messageId);
                        SendMessage(stream, parameters, pcid, message);
                        Core.DicomMessage response;
                        do
                        {
                            response = ReceiveMessage(stream, parameters);
                            request.PostResponse(response);
                        }
                        while (response.Status.Status == CoreNetwork.DicomState.Pending);
                    }
                    client.ReceiveTimeout = AssociationReleaseTimeoutInMs;
                    CoreNetwork.Pdu.WriteReleaseRequest(stream);
                    while (CoreNetwork.Pdu.Read(stream).Type != CoreNetwork.PduType.ReleaseResponse)
                    {
                    }
                    AssociationReleased?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private CoreNetwork.ClientAssociationParameters Negotiate(Stream stream, DicomRequest[] queued)
        {
            var parameters = new CoreNetwork.ClientAssociationParameters(CallingAe, CalledAe, CoreNetwork.DicomAssociation.ResolveEndPoint(Host, Port));
            foreach (DicomRequest request in queued.GroupBy(r => r.SopClassUid + string.Join(",", r.TransferSyntaxes.Select(t => t.UidString))).Select(g => g.First()))
            {
                Core.SopClass sopClass = Core.SopClass.GetSopClass(request.SopClassUid);
                if (parameters.FindAbstractSyntax(sopClass) != 0)
                {
                    continue;
                }
                byte pcid = parameters.AddPresentationContext(sopClass);
                foreach (Core.TransferSyntax syntax in request.TransferSyntaxes)
                {
                    parameters.AddTransferSyntax(pcid, syntax);
                }
            }
            CoreNetwork.Pdu.WriteAssociateRequest(stream, parameters);
            CoreNetwork.RawPdu answer = CoreNetwork.Pdu.Read(stream);
            switch (answer.Type)
            {
                case CoreNetwork.PduType.AssociateAccept:
                    CoreNetwork.Pdu.ParseAssociate(answer.Body, parameters, false);
                    AssociationAccepted?.Invoke(this, new AssociationAcceptedEventArgs());
                    return parameters;
                case CoreNetwork.PduType.AssociateReject:
                    AssociationRejected?.Invoke(this, new AssociationRejectedEventArgs(answer.Body[1], answer.Body[2], answer.Body[3]));
                    throw new CoreNetwork.DicomAssociationRejectedException(answer.Body[1], answer.Body[2], answer.Body[3]);
                case CoreNetwork.PduType.Abort:
                    throw new CoreNetwork.DicomAssociationAbortedException(answer.Body[2], answer.Body[3]);
                default:
                    throw new CoreNetwork.DicomNetworkException("Unexpected answer to A-ASSOCIATE-RQ: " + answer.Type);
            }
        }

        private static void SendMessage(Stream stream, CoreNetwork.AssociationParameters parameters, byte pcid, Core.DicomMessage message)
        {
            SendFragments(stream, parameters, pcid, true, message.EncodeCommand());
            if (message.DataSet.Count > 0)
            {
                SendFragments(stream, parameters, pcid, false, Core.DicomCodec.Encode(message.DataSet, parameters.GetPresentationContext(pcid).AcceptedTransferSyntax));
            }
        }

        private static void SendFragments(Stream stream, CoreNetwork.AssociationParameters parameters, byte pcid, bool command, byte[] value)
        {
            int fragment = (int)(parameters.RemoteMaxPduLength == 0 ? 1u << 16 : Math.Min(parameters.RemoteMaxPduLength, 1u << 20)) - 6;
            int offset = 0;
            do
            {
                int length = Math.Min(fragment, value.Length - offset);
                var part = new byte[length];
                Buffer.BlockCopy(value, offset, part, 0, length);
                offset += length;
                CoreNetwork.Pdu.WriteDataTransfer(stream, new List<CoreNetwork.Pdv> { new CoreNetwork.Pdv(pcid, command, offset >= value.Length, part) });
            }
            while (offset < value.Length);
        }

        private static Core.DicomMessage ReceiveMessage(Stream stream, CoreNetwork.AssociationParameters parameters)
        {
            var command = new MemoryStream();
            var data = new MemoryStream();
            Core.DicomMessage message = null;
            while (true)
            {
                CoreNetwork.RawPdu pdu = CoreNetwork.Pdu.Read(stream);
                if (pdu.Type == CoreNetwork.PduType.Abort)
                {
                    throw new CoreNetwork.DicomAssociationAbortedException(pdu.Body[2], pdu.Body[3]);
                }
                if (pdu.Type != CoreNetwork.PduType.DataTransfer)
                {
                    throw new CoreNetwork.DicomNetworkException("Unexpected PDU: " + pdu.Type);
                }
                foreach (CoreNetwork.Pdv pdv in CoreNetwork.Pdu.ParseDataTransfer(pdu.Body))
                {
                    (pdv.IsCommand ? command : data).Write(pdv.Value, 0, pdv.Value.Length);
                    if (pdv.IsCommand && pdv.IsLastFragment)
                    {
                        message = new Core.DicomMessage(Core.DicomCodec.Decode(command.ToArray(), Core.TransferSyntax.ImplicitVrLittleEndian), null);
                        if (!message.HasDataSet)
                        {
                            return message;
                        }
                    }
                    else if (!pdv.IsCommand && pdv.IsLastFragment && message != null)
                    {
                        Core.TransferSyntax syntax = parameters.GetPresentationContext(pdv.PresentationContextId).AcceptedTransferSyntax;
                        return new Core.DicomMessage(message.CommandSet, Core.DicomCodec.Decode(data.ToArray(), syntax));
                    }
                }
            }
        }
    }
}
