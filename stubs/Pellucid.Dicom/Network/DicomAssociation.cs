// Replacement for Pellucid.Dicom.Network (ClearCanvas API shape): one association over TCP, sending and receiving
// DIMSE messages in P-DATA-TF PDUs. Connect opens it as requester; an acceptor builds it on an accepted TcpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Pellucid.Dicom.Network
{
    public class DicomNetworkException : Exception
    {
        public DicomNetworkException(string message)
            : base(message)
        {
        }
    }

    public class DicomAssociationRejectedException : DicomNetworkException
    {
        public DicomAssociationRejectedException(byte result, byte source, byte reason)
            : base(string.Format("Association rejected (result {0}, source {1}, reason {2})", result, source, reason))
        {
            Result = result;
            Source = source;
            Reason = reason;
        }

        public byte Result { get; }

        public byte Source { get; }

        public byte Reason { get; }
    }

    public class DicomAssociationAbortedException : DicomNetworkException
    {
        public DicomAssociationAbortedException(byte source, byte reason)
            : base(string.Format("Association aborted (source {0}, reason {1})", source, reason))
        {
        }
    }

    public class DicomAssociation : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        public DicomAssociation(TcpClient client, AssociationParameters parameters)
        {
            this.client = client;
            Parameters = parameters;
            client.ReceiveTimeout = parameters.ReadTimeout;
            client.SendTimeout = parameters.WriteTimeout;
            stream = client.GetStream();
        }

        public AssociationParameters Parameters { get; }

        public Stream Stream
        {
            get { return stream; }
        }

        /// <summary>Connects to the peer and negotiates the proposed contexts. Throws
        /// DicomAssociationRejectedException when the peer rejects the association.</summary>
        public static DicomAssociation Connect(ClientAssociationParameters parameters)
        {
            var client = new TcpClient(parameters.RemoteEndPoint.AddressFamily);
            try
            {
                if (!client.ConnectAsync(parameters.RemoteEndPoint.Address, parameters.RemoteEndPoint.Port).Wait(parameters.ConnectTimeout))
                {
                    throw new TimeoutException("No connection to " + parameters.RemoteEndPoint + " within the timeout");
                }
            }
            catch (AggregateException ex)
            {
                client.Close();
                throw ex.InnerException;
            }
            var association = new DicomAssociation(client, parameters);
            try
            {
                Pdu.WriteAssociateRequest(association.stream, parameters);
                RawPdu answer = Pdu.Read(association.stream);
                switch (answer.Type)
                {
                    case PduType.AssociateAccept:
                        Pdu.ParseAssociate(answer.Body, parameters, false);
                        return association;
                    case PduType.AssociateReject:
                        throw new DicomAssociationRejectedException(answer.Body[1], answer.Body[2], answer.Body[3]);
                    case PduType.Abort:
                        throw new DicomAssociationAbortedException(answer.Body[2], answer.Body[3]);
                    default:
                        throw new DicomNetworkException("Unexpected answer to A-ASSOCIATE-RQ: " + answer.Type);
                }
            }
            catch
            {
                association.Dispose();
                throw;
            }
        }

        public static IPEndPoint ResolveEndPoint(string host, int port)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First();
            }
            return new IPEndPoint(address, port);
        }

        /// <summary>Sends the command, then the data set (if any) in the context's transfer syntax.</summary>
        public void SendMessage(byte pcid, DicomMessage message)
        {
            SendFragments(pcid, true, message.EncodeCommand());
            if (message.DataSet.Count > 0)
            {
                SendFragments(pcid, false, DicomCodec.Encode(message.DataSet, TransferSyntaxOf(pcid)));
            }
        }

        /// <summary>Receives the next message. Returns null when the peer asks for release (answered and closed).</summary>
        public DicomMessage ReceiveMessage(out byte pcid)
        {
            pcid = 0;
            var command = new MemoryStream();
            var data = new MemoryStream();
            DicomMessage message = null;
            while (true)
            {
                RawPdu pdu = Pdu.Read(stream);
                if (pdu.Type == PduType.ReleaseRequest)
                {
                    Pdu.WriteReleaseResponse(stream);
                    Dispose();
                    return null;
                }
                if (pdu.Type == PduType.Abort)
                {
                    Dispose();
                    throw new DicomAssociationAbortedException(pdu.Body[2], pdu.Body[3]);
                }
                if (pdu.Type != PduType.DataTransfer)
                {
                    throw new DicomNetworkException("Unexpected PDU: " + pdu.Type);
                }
                foreach (Pdv pdv in Pdu.ParseDataTransfer(pdu.Body))
                {
                    pcid = pdv.PresentationContextId;
                    (pdv.IsCommand ? command : data).Write(pdv.Value, 0, pdv.Value.Length);
                    if (pdv.IsCommand && pdv.IsLastFragment)
                    {
                        message = new DicomMessage(DicomCodec.Decode(command.ToArray(), TransferSyntax.ImplicitVrLittleEndian), null);
                        if (!message.HasDataSet)
                        {
                            return message;
                        }
                    }
                    else if (!pdv.IsCommand && pdv.IsLastFragment && message != null)
                    {
                        return new DicomMessage(message.CommandSet, DicomCodec.Decode(data.ToArray(), TransferSyntaxOf(pcid)));
                    }
                }
            }
        }

        /// <summary>Sends A-RELEASE-RQ, waits for A-RELEASE-RP and closes.</summary>
        public void Release()
        {
            try
            {
                Pdu.WriteReleaseRequest(stream);
                while (Pdu.Read(stream).Type != PduType.ReleaseResponse)
                {
                }
            }
            finally
            {
                Dispose();
            }
        }

        public void Abort()
        {
            try
            {
                Pdu.WriteAbort(stream, 0, 0);
            }
            finally
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            client.Close();
        }

        private TransferSyntax TransferSyntaxOf(byte pcid)
        {
            DicomPresContext context = Parameters.GetPresentationContext(pcid);
            return context != null && context.AcceptedTransferSyntax != null ? context.AcceptedTransferSyntax : TransferSyntax.ImplicitVrLittleEndian;
        }

        private void SendFragments(byte pcid, bool command, byte[] value)
        {
            uint max = Parameters.RemoteMaxPduLength == 0 ? 1 << 20 : Math.Min(Parameters.RemoteMaxPduLength, 1u << 20);
            int fragment = (int)max - 6;
            int offset = 0;
            do
            {
                int length = Math.Min(fragment, value.Length - offset);
                var part = new byte[length];
                Buffer.BlockCopy(value, offset, part, 0, length);
                offset += length;
                Pdu.WriteDataTransfer(stream, new List<Pdv> { new Pdv(pcid, command, offset >= value.Length, part) });
            }
            while (offset < value.Length);
        }
    }
}
