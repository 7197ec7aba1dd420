// Replacement for Pellucid.Dicom.Network.Scu (ClearCanvas API shape): the Verification SCU (C-ECHO).
using System;
using System.Net.Sockets;

namespace Pellucid.Dicom.Network.Scu
{
    public enum VerificationResult
    {
        Success,
        Failed,
        Canceled,
        TimeoutExpired,
        AssociationRejected
    }

    public class VerificationScu : ScuBase
    {
        public VerificationResult Result { get; private set; }

        /// <summary>Opens an association, sends C-ECHO-RQ and releases; Success only on a success status.</summary>
        public VerificationResult Verify(string clientAETitle, string remoteAE, string remoteHost, int remotePort)
        {
            DicomAssociation association = null;
            try
            {
                association = Connect(clientAETitle, remoteAE, remoteHost, remotePort);
                byte pcid = AssociationParameters.FindAcceptedAbstractSyntax(SopClass.VerificationSopClass);
                if (pcid == 0)
                {
                    FailureDescription = "The peer accepted no Verification presentation context";
                    ResultStatus = DicomState.Failure;
                    association.Abort();
                    return Result = VerificationResult.Failed;
                }
                var request = new DicomMessage();
                request.CommandField = DicomCommandField.CEchoRequest;
                request.MessageId = NextMessageId();
                request.AffectedSopClassUid = SopClass.VerificationSopClass.Uid;
                association.SendMessage(pcid, request);
                DicomMessage response = association.ReceiveMessage(out pcid);
                if (response == null || response.CommandField != DicomCommandField.CEchoResponse)
                {
                    FailureDescription = "No C-ECHO response";
                    ResultStatus = DicomState.Failure;
                    return Result = VerificationResult.Failed;
                }
                ResultStatus = response.Status.Status;
                association.Release();
                return Result = ResultStatus == DicomState.Success ? VerificationResult.Success : VerificationResult.Failed;
            }
            catch (DicomAssociationRejectedException ex)
            {
                Fail(ex);
                return Result = VerificationResult.AssociationRejected;
            }
            catch (TimeoutException ex)
            {
                Fail(ex);
                return Result = VerificationResult.TimeoutExpired;
            }
            catch (Exception ex)
            {
                Fail(ex);
                if (association != null)
                {
                    association.Dispose();
                }
                var socketError = ex.InnerException as SocketException;
                return Result = socketError != null && socketError.SocketErrorCode == SocketError.TimedOut ? VerificationResult.TimeoutExpired : VerificationResult.Failed;
            }
        }

        protected override void SetPresentationContexts()
        {
            byte pcid = AssociationParameters.AddPresentationContext(SopClass.VerificationSopClass);
            AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ImplicitVrLittleEndian);
        }
    }
}
