// Replacement for Pellucid.Dicom.Network.Scu (ClearCanvas API shape): the Modality Worklist C-FIND SCU.
using System;
using System.Collections.Generic;
using Pellucid.Dicom.Iod.Iods;

namespace Pellucid.Dicom.Network.Scu
{
    public class ModalityWorklistScu : ScuBase
    {
        public SopClass FindSopClass
        {
            get { return SopClass.ModalityWorklistInformationModelFind; }
        }

        /// <summary>Sends the query as a C-FIND-RQ and returns the identifier of each pending response. A failure
        /// (no association, a failure status) is kept in ResultStatus and FailureDescription and thrown.</summary>
        public IList<DicomAttributeCollection> Find(string clientAETitle, string remoteAE, string remoteHost, int remotePort, ModalityWorklistIod query)
        {
            return Find(clientAETitle, remoteAE, remoteHost, remotePort, (DicomAttributeCollection)query.DicomAttributeProvider);
        }

        public IList<DicomAttributeCollection> Find(string clientAETitle, string remoteAE, string remoteHost, int remotePort, DicomAttributeCollection query)
        {
            var results = new List<DicomAttributeCollection>();
            DicomAssociation association = null;
            try
            {
                association = Connect(clientAETitle, remoteAE, remoteHost, remotePort);
                byte pcid = AssociationParameters.FindAcceptedAbstractSyntax(FindSopClass);
                if (pcid == 0)
                {
                    association.Abort();
                    throw new DicomNetworkException("The peer accepted no Modality Worklist presentation context");
                }
                var request = new DicomMessage(null, query);
                request.CommandField = DicomCommandField.CFindRequest;
                request.MessageId = NextMessageId();
                request.AffectedSopClassUid = FindSopClass.Uid;
                request.Priority = DicomPriority.Medium;
                association.SendMessage(pcid, request);
                DicomMessage response;
                while (true)
                {
                    response = association.ReceiveMessage(out pcid);
                    if (response == null)
                    {
                        throw new DicomNetworkException("The peer released the association before the last C-FIND response");
                    }
                    ResultStatus = response.Status.Status;
                    if (ResultStatus != DicomState.Pending)
                    {
                        break;
                    }
                    if (response.HasDataSet)
                    {
                        results.Add(response.DataSet);
                    }
                }
                association.Release();
                if (ResultStatus == DicomState.Failure)
                {
                    throw new DicomNetworkException("C-FIND failed: " + response.Status);
                }
                return results;
            }
            catch (Exception ex)
            {
                Fail(ex);
                if (association != null)
                {
                    association.Dispose();
                }
                throw;
            }
        }

        protected override void SetPresentationContexts()
        {
            byte pcid = AssociationParameters.AddPresentationContext(FindSopClass);
            AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ExplicitVrLittleEndian);
            AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ImplicitVrLittleEndian);
        }
    }
}
