// Replacement for Pellucid.Dicom.Network (ClearCanvas API shape), server side: accepts associations on a TCP port
// for one AE title and a set of SOP classes, and answers each request message through a handler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Pellucid.Dicom.Network
{
    public class DicomListener : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string aeTitle;
        private readonly IList<SopClass> sopClasses;
        private readonly Func<DicomAssociation, byte, DicomMessage, DicomMessage> handler;

        /// <summary>The handler gets each request and returns the response to send (null: none).</summary>
        public DicomListener(IPAddress address, int port, string aeTitle, IList<SopClass> sopClasses, Func<DicomAssociation, byte, DicomMessage, DicomMessage> handler)
        {
            listener = new TcpListener(address, port);
            this.aeTitle = aeTitle;
            this.sopClasses = sopClasses;
            this.handler = handler;
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var parameters = new AssociationParameters(null, null, (IPEndPoint)client.Client.RemoteEndPoint);
            var association = new DicomAssociation(client, parameters);
            try
            {
                RawPdu request = Pdu.Read(association.Stream);
                if (request.Type != PduType.AssociateRequest)
                {
                    association.Abort();
                    return;
                }
                Pdu.ParseAssociate(request.Body, parameters, true);
                if (parameters.CalledAE != aeTitle)
                {
                    Pdu.WriteAssociateReject(association.Stream, 1, 1, 7);
                    association.Dispose();
                    return;
                }
                foreach (DicomPresContext context in parameters.GetPresentationContexts())
                {
                    bool known = sopClasses.Any(s => s.Uid == context.AbstractSyntax.Uid);
                    context.AcceptedTransferSyntax = context.ProposedTransferSyntaxes.FirstOrDefault();
                    context.Result = !known ? DicomPresContextResult.RejectAbstractSyntaxNotSupported
                        : context.AcceptedTransferSyntax == null ? DicomPresContextResult.RejectTransferSyntaxesNotSupported
                        : DicomPresContextResult.Accept;
                }
                Pdu.WriteAssociateAccept(association.Stream, parameters);
                while (true)
                {
                    byte pcid;
                    DicomMessage message = association.ReceiveMessage(out pcid);
                    if (message == null)
                    {
                        return;
                    }
                    DicomMessage response = handler(association, pcid, message);
                    if (response != null)
                    {
                        association.SendMessage(pcid, response);
                    }
                }
            }
            catch (Exception)
            {
                association.Dispose();
            }
        }
    }
}
