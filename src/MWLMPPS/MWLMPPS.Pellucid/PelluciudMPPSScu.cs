/*
 * Sends one Modality Performed Procedure Step request per association. MppsConnect connects, finds
 * the context the peer accepted for the MPPS SOP class, and sends N-CREATE when a create object is
 * given, otherwise N-SET. It then reads one response, stores its status, reports it through the
 * delegate and releases the association. The SOP instance UID persists between calls, so an N-SET
 * targets the instance made by an earlier N-CREATE through this same object. The transfer syntax
 * flags must be set before connecting.
 */
using System;
using Pellucid.Dicom;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Scu;

namespace MWLMPPS.Pellucid
{
    /// <summary>
    /// Modality Performed Procedure Step SCU: N-CREATE of the step, then N-SET on the same SOP instance
    /// </summary>
    public class PelluciudMPPSScu : ScuBase
    {
        public delegate void MPPSBeforeReleaseMessage(string mppsName, string mppsStatus);

        /// <summary>
        /// Receives the request name and the response status just before each release; it must be
        /// assigned before MppsConnect runs, because it is invoked for every answered request.
        /// </summary>
        public MPPSBeforeReleaseMessage _delMPPSBeforeReleaseMessage;

        public bool _implictVrLittleEndian = false;
        public bool _explictVrLittleEndian = false;
        public bool _explictVrBigEndian = false;

        /// <summary>SOP Instance UID of the step created last; N-SET updates it</summary>
        private string _sopInstanceUid = string.Empty;

        public bool ImplicitVrLittleEndian { set { _implictVrLittleEndian = value; } }

        public bool ExplictVrLittleEndian { set { _explictVrLittleEndian = value; } }

        public bool ExplictVrBigEndian { set { _explictVrBigEndian = value; } }

        public string SopInstanceUid
        {
            get { return _sopInstanceUid; }
        }

        /// <summary>
        /// Sends N-CREATE with createIod, or else N-SET with setIod, and returns the state of the response
        /// </summary>
        public DicomState MppsConnect(string callingAE, string calledAE, string host, int port, PellucidModalityPerformedProcedureStepIod createIod, PellucidMPPSNSetIod setIod)
        {
            DicomAssociation association = null;
            try
            {
                association = Connect(callingAE, calledAE, host, port);
                SopClass mpps = SopClass.ModalityPerformedProcedureStepSopClass;
                // Zero means the peer accepted no context for the MPPS SOP class; the association
                // is aborted and the exception is handled by the catch below.
                byte pcid = AssociationParameters.FindAcceptedAbstractSyntax(mpps);
                if (pcid == 0)
                {
                    association.Abort();
                    throw new DicomNetworkException("The peer accepted no MPPS presentation context");
                }
                string mppsName;
                DicomMessage request;
                if (createIod != null)
                {
                    mppsName = "N-Create";
                    // A UID generated here names the new instance unless the N-CREATE response
                    // supplies a different one.
                    _sopInstanceUid = DicomUid.GenerateUid().UID;
                    request = new DicomMessage(null, (DicomAttributeCollection)createIod.DicomAttributeProvider);
                    request.CommandField = DicomCommandField.NCreateRequest;
                    request.AffectedSopClassUid = mpps.Uid;
                    request.AffectedSopInstanceUid = _sopInstanceUid;
                }
                else
                {
                    mppsName = "N-Set";
                    request = new DicomMessage(null, (DicomAttributeCollection)setIod.DicomAttributeProvider);
                    request.CommandField = DicomCommandField.NSetRequest;
                    request.RequestedSopClassUid = mpps.Uid;
                    request.RequestedSopInstanceUid = _sopInstanceUid;
                }
                request.MessageId = NextMessageId();
                association.SendMessage(pcid, request);
                DicomMessage response = association.ReceiveMessage(out pcid);
                if (response == null)
                {
                    throw new DicomNetworkException("No " + mppsName + " response");
                }
                // Applies only to N-CREATE: a non-empty affected SOP instance UID in the response
                // replaces the generated one, so a following N-SET addresses the instance the peer
                // reports.
                if (createIod != null && response.AffectedSopInstanceUid.Length > 0)
                {
                    _sopInstanceUid = response.AffectedSopInstanceUid;
                }
                ResultStatus = response.Status.Status;
                // On success FailureDescription is empty; any other state stores the text of the
                // response status.
                FailureDescription = ResultStatus == DicomState.Success ? string.Empty : response.Status.ToString();
                _delMPPSBeforeReleaseMessage(mppsName, ResultStatus.ToString());
                association.Release();
                return ResultStatus;
            }
            catch (Exception ex)
            {
                // The failure is recorded through Fail, the association is disposed without a
                // release, and the exception is rethrown to the caller.
                Fail(ex);
                if (association != null)
                {
                    association.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Adds one presentation context for the MPPS SOP class. It offers explicit VR little
        /// endian, implicit VR little endian and explicit VR big endian in that order, each only
        /// when its flag is set.
        /// </summary>
        protected override void SetPresentationContexts()
        {
            byte pcid = AssociationParameters.AddPresentationContext(SopClass.ModalityPerformedProcedureStepSopClass);
            if (_explictVrLittleEndian)
            {
                AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ExplicitVrLittleEndian);
            }
            if (_implictVrLittleEndian)
            {
                AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ImplicitVrLittleEndian);
            }
            if (_explictVrBigEndian)
            {
                AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ExplicitVrBigEndian);
            }
        }
    }
}
