// Replacement for Pellucid.Dicom.Network.Scp (ClearCanvas API shape): the acceptor side. Listens on a port, accepts
// associations (the presentation contexts of the supported SOP classes, uncompressed transfer syntaxes), answers
// C-ECHO itself and hands every other message to a handler, one thread per association.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Pellucid.Common.Dicom;

namespace Pellucid.Dicom.Network.Scp
{
    public delegate void DicomMessageHandler(DicomAssociation association, byte pcid, DicomMessage message);

    public class DicomListener : IDicomServerContext
    {
        private static readonly TransferSyntax[] Preferred = { TransferSyntax.ExplicitVrLittleEndian, TransferSyntax.ImplicitVrLittleEndian, TransferSyntax.ExplicitVrBigEndian };

        private readonly IList<SupportedSop> supported;
        private readonly DicomMessageHandler handler;
        private TcpListener listener;

        /// <summary>supported: the SOP classes to accept (null: every SOP class proposed).</summary>
        public DicomListener(string aeTitle, int port, IList<SupportedSop> supported, DicomMessageHandler handler)
        {
            AETitle = aeTitle;
            Port = port;
            this.supported = supported;
            this.handler = handler;
        }

        public string AETitle { get; }

        public int Port { get; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "DICOM listener " + Port }.Start();
        }

        public void Stop()
        {
            TcpListener stopping = listener;
            listener = null;
            if (stopping != null)
            {
                stopping.Stop();
            }
        }

        private void AcceptLoop()
        {
            TcpListener current = listener;
            while (current != null && listener == current)
            {
                try
                {
                    TcpClient client = current.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    if (listener == current)
                    {
                        Platform.Log(LogLevel.Error, "Accepting on port {0} failed: {1}", Port, ex.Message);
                    }
                    return;
                }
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
                foreach (DicomPresContext context in parameters.GetPresentationContexts())
                {
                    Negotiate(context);
                }
                Pdu.WriteAssociateAccept(association.Stream, parameters);
                byte pcid;
                DicomMessage message;
                while ((message = association.ReceiveMessage(out pcid)) != null)
                {
                    if (message.CommandField == DicomCommandField.CEchoRequest)
                    {
                        association.SendMessage(pcid, message.CreateResponse(DicomCommandField.CEchoResponse, DicomStatus.Success));
                        continue;
                    }
                    handler(association, pcid, message);
                }
            }
            catch (Exception ex)
            {
                Platform.Log(LogLevel.Error, "Association from {0} ended: {1}", parameters.RemoteEndPoint, ex.Message);
                association.Dispose();
            }
        }

        private void Negotiate(DicomPresContext context)
        {
            bool known = context.AbstractSyntax.Uid == SopClass.VerificationSopClass.Uid || supported == null
                || supported.Any(s => s.SopClass.Uid == context.AbstractSyntax.Uid);
            if (!known)
            {
                context.Result = DicomPresContextResult.RejectAbstractSyntaxNotSupported;
                return;
            }
            // The transfer syntax is picked from this fixed list alone, and any syntaxes a
            // SupportedSop carries are not consulted, unlike ClearCanvas, which accepts from each
            // SupportedSop's own syntax list.
            context.AcceptedTransferSyntax = Preferred.FirstOrDefault(s => context.ProposedTransferSyntaxes.Contains(s));
            context.Result = context.AcceptedTransferSyntax == null ? DicomPresContextResult.RejectTransferSyntaxesNotSupported : DicomPresContextResult.Accept;
        }
    }
}
