/*
 * Runs DICOM network operations as a service class user against a remote node: C-ECHO
 * verification, C-STORE of files, a study-level C-FIND by patient ID, and a modality worklist
 * C-FIND. Each method builds a fresh DicomClient from the remote node's address and AE title and
 * the caller's own AE title, queues its requests, and awaits SendAsync. Response callbacks write
 * into local variables or lists that the method reads once SendAsync has completed. Failure or
 * cancel statuses make the store and query methods throw InvalidOperationException after sending.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dicom;
using Dicom.Network;
using Dicom.Network.Client;
using Dicom.Network.Client.EventArguments;

using Dorvetec.Trinethra.DICM.Data;

namespace Dorvetec.Trinethra.DICM
{
    public sealed class DIMSE
    {
        #region -> Verify

        #region -> Verify <Async>

        /// <summary>
        /// Returns the C-ECHO response status as text, or an empty string if no response callback
        /// ran before SendAsync completed.
        /// </summary>
        public static async Task<string> Verify(DicmServiceClass scp, DicmServiceClass me)
        {
            // The third argument turns TLS off here; the three numbers are the association
            // request, release and linger timeouts in milliseconds.
            DicomClient client = new DicomClient(scp.IP, scp.Port, false,
                                                 me.AET, scp.AET,
                                                 5000, 10000,
                                                 50
                                                );
            client.NegotiateAsyncOps();

        var request = new DicomCEchoRequest();
            
            string asString = string.Empty;
            // The callback runs during SendAsync, so asString holds the status by the time the
            // method returns.
            request.OnResponseReceived = delegate (DicomCEchoRequest rq, DicomCEchoResponse rp)
            {
                asString = rp.Status.ToString();
            };
                

            await client.AddRequestAsync(request);
            await client.SendAsync();
            return asString;
        }
        #endregion
        #endregion

        #region -> Store <RQ>
        #region -> Push to Store Async
        /// <summary>
        /// Each path becomes one C-STORE request on a single association; the method throws after
        /// sending if any response had a Failure or Cancel status, while Warning counts as stored.
        /// </summary>
        public static async Task PushFilesToStorage(List<string> files, DicmServiceClass scp, DicmServiceClass me)
        {
            // Unlike Verify, this client is created with TLS turned on.
            DicomClient client = new DicomClient(scp.IP, scp.Port, true,
                                                me.AET, scp.AET,
                                                5000, 10000,
                                                50  );
            client.NegotiateAsyncOps();

            DicomRequest[] dcmIOD = new DicomRequest[files.Count];

            var i = 0;
            var failed = 0;
            foreach(var file in files) 
            {
                var request = new DicomCStoreRequest(file);
                // Responses can arrive on other threads, so the failure count is raised with
                // Interlocked rather than with a plain increment.
                request.OnResponseReceived = delegate (DicomCStoreRequest req, DicomCStoreResponse rsp)
                {
                    if (IsFailure(rsp.Status))
                        System.Threading.Interlocked.Increment(ref failed);
                };
                dcmIOD[i++] = request;
            }

            client.AssociationAccepted += OnAssociationAccept;
            client.AssociationRejected += OnAssociationReject;
            client.AssociationReleased += OnAssociationRelease;
            await client.AddRequestsAsync(dcmIOD);   
            await client.SendAsync();         
            // Example: three files with one Failure response give the message "1 file(s) were not
            // stored by the storage server."
            if (failed > 0)
                throw new InvalidOperationException(failed + " file(s) were not stored by the storage server.");
        }
        #endregion
        #endregion

        #region -> Find
        #region -> Find <Async>
        /// <summary>
        /// Sends one study-level C-FIND whose identifier comes from IOD.createCFindIod with
        /// PatientID set to mrn, and returns every matched dataset in arrival order.
        /// </summary>
        public static async Task<List<DicomDataset>> GetC_Find(DicmServiceClass mwl, DicmServiceClass me,string mrn)
        {
            
            DicomStatus status = null;
            DicomClient dcmClient = new DicomClient(mwl.IP, mwl.Port,
                                              true, me.AET, mwl.AET,
                                              5000, 10000,
                                              50);
            dcmClient.NegotiateAsyncOps();
            DicomCFindRequest dcmRequest = new DicomCFindRequest(DicomQueryRetrieveLevel.Study);
            dcmRequest.Dataset = IOD.createCFindIod();
            dcmRequest.Dataset.AddOrUpdate(DicomTag.PatientID, mrn);
           
            List<DicomDataset> cfind = new List<DicomDataset>();
            // Each response overwrites status, so the last one received decides whether the method
            // throws; responses without a dataset still update it.
            dcmRequest.OnResponseReceived = delegate (DicomCFindRequest rq, DicomCFindResponse rs)
            {
                if (rs.HasDataset)
                {
                    cfind.Add(rs.Dataset); // Attach to a list<> for further processing.
                    status = rs.Status;
                }
                 else
                {
                    status = rs.Status;
                }

            };
            dcmClient.AssociationAccepted += OnAssociationAccept;
            dcmClient.AssociationRejected += OnAssociationReject;
            dcmClient.AssociationReleased += OnAssociationRelease;
            await dcmClient.AddRequestAsync(dcmRequest);
            await dcmClient.SendAsync();           
            // A null status means no response arrived, and the method then returns an empty list
            // without throwing.
            if (status != null && IsFailure(status))
                throw new InvalidOperationException("C-FIND failed with status: " + status);
            return cfind;
        }
        #endregion

        #region -> GetWorkList <Async> 
        /// <summary>
        /// Queries the worklist information model at medium priority, prints key fields of each
        /// match to the console and returns the matched datasets.
        /// </summary>
        public static async Task<List<DicomDataset> > GetWorkList(DicmServiceClass mwl, DicmServiceClass me, SearchList sl)
        {
            // No NegotiateAsyncOps call and no TLS here, unlike the C-FIND and C-STORE methods.
            DicomClient client = new DicomClient(mwl.IP, mwl.Port,
                                                false, me.AET, mwl.AET,
                                                5000, 10000,
                                                50);

            List<DicomDataset> workList = new List<DicomDataset>();
            DicomStatus status = null;

            var request = new DicomCFindRequest(DicomUID.ModalityWorklistInformationModelFind, DicomPriority.Medium);
            // The request's own dataset is passed in and the result replaces it, so the search
            // filters from sl and the caller's details are built on top of it.
            request.Dataset = Dorvetec.Trinethra.DICM.IOD.CreateWorkListIod(request.Dataset, me, sl);
           
          request.OnResponseReceived = delegate (DicomCFindRequest rq, DicomCFindResponse rsp)
            {
                status = rsp.Status;
                if (rsp.HasDataset)
                {
                    workList.Add(rsp.Dataset);
                    // Missing tags fall back to defaults: an empty string for text and DateTime's
                    // default value for the study date.
                    string nameAny = rsp.Dataset.GetSingleValueOrDefault(DicomTag.PatientName, string.Empty);
                    DateTime fetchedDate = rsp.Dataset.GetSingleValueOrDefault(DicomTag.StudyDate, new DateTime());
                    string studuInstanceUID = rsp.Dataset.GetSingleValueOrDefault(DicomTag.StudyInstanceUID, string.Empty);
                    string accessionNumber = rsp.Dataset.GetSingleValueOrDefault(DicomTag.AccessionNumber, string.Empty);

              
                    Console.WriteLine("Matched Result...");
                    Console.WriteLine("Accession number -> " + accessionNumber);
                    Console.WriteLine("Patient Found ->  " + nameAny + " ");
                    Console.WriteLine(string.Format("Study Date ->  {0} ", fetchedDate));
                    Console.WriteLine("Study UID ->  " + studuInstanceUID + " ");
                }

            };
            client.AssociationAccepted += OnAssociationAccept;
            client.AssociationRejected += OnAssociationReject;
            client.AssociationReleased += OnAssociationRelease;
           
            await client.AddRequestAsync(request);
          
            await client.SendAsync();
            if (status != null && IsFailure(status))
                throw new InvalidOperationException("Worklist C-FIND failed with status: " + status);
            return workList;
        }
        #endregion
        #endregion
        /// <summary>
        /// Only Failure and Cancel count; Success, Warning and Pending give false.
        /// </summary>
        private static bool IsFailure(DicomStatus status)
        {
            return status.State == DicomState.Failure || status.State == DicomState.Cancel;
        }

        /// <summary>
        /// Subscribed by the store and query methods for association release; its body takes no
        /// action.
        /// </summary>
        private static void OnAssociationRelease(object sender, EventArgs e)
        {
        }

        private static void OnAssociationReject(object sender, AssociationRejectedEventArgs e)
        {
        }

        private static void OnAssociationAccept(object sender, AssociationAcceptedEventArgs e)
        {
        }
    }
}
