// Replacement for Pellucid.Dicom.Network.Scu (ClearCanvas API shape): what every SCU shares: the association
// parameters, the presentation contexts a subclass proposes, connect, message ids, release and the result.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Pellucid.Dicom.Network.Scu
{
    public abstract class ScuBase : IDisposable
    {
        private int messageId;

        public string ClientAETitle { get; protected set; }

        public string RemoteAE { get; protected set; }

        public string RemoteHost { get; protected set; }

        public int RemotePort { get; protected set; }

        public ClientAssociationParameters AssociationParameters { get; protected set; }

        public DicomState ResultStatus { get; protected set; }

        public string FailureDescription { get; protected set; }

        /// <summary>Adds the presentation contexts this SCU proposes to AssociationParameters.</summary>
        protected abstract void SetPresentationContexts();

        /// <summary>Opens the association: the parameters are built and the contexts proposed.</summary>
        protected DicomAssociation Connect(string clientAETitle, string remoteAE, string remoteHost, int remotePort)
        {
            ClientAETitle = clientAETitle;
            RemoteAE = remoteAE;
            RemoteHost = remoteHost;
            RemotePort = remotePort;
            AssociationParameters = new ClientAssociationParameters(clientAETitle, remoteAE, DicomAssociation.ResolveEndPoint(remoteHost, remotePort));
            SetPresentationContexts();
            return DicomAssociation.Connect(AssociationParameters);
        }

        protected ushort NextMessageId()
        {
            return (ushort)Interlocked.Increment(ref messageId);
        }

        /// <summary>Records a failure: the state and the text of what went wrong.</summary>
        protected void Fail(Exception ex)
        {
            ResultStatus = DicomState.Failure;
            FailureDescription = ex is SocketException ? "Connection failed: " + ex.Message : ex.Message;
        }

        public virtual void Dispose()
        {
        }
    }
}
