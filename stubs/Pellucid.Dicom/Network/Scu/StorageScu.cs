// Replacement for Pellucid.Dicom.Network.Scu (ClearCanvas API shape): the Storage SCU. Sends Part-10 files with
// C-STORE over one association (a presentation context per SOP class) and keeps the status of each instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pellucid.Dicom.Network.Scu
{
    public class StorageInstance
    {
        public StorageInstance(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; }

        public string SopClassUid { get; private set; }

        public string SopInstanceUid { get; private set; }

        /// <summary>The status the peer answered (or the local failure); null until the instance is sent.</summary>
        public DicomStatus SendStatus { get; set; }

        public string ExtendedFailureDescription { get; set; }

        internal DicomFile Load()
        {
            var file = new DicomFile(Filename);
            file.Load();
            SopClassUid = file.DataSet[DicomTags.SopClassUid].GetString(0, file.MediaStorageSopClassUid);
            SopInstanceUid = file.DataSet[DicomTags.SopInstanceUid].GetString(0, file.MediaStorageSopInstanceUid);
            return file;
        }
    }

    public class StorageScu : ScuBase
    {
        private static readonly DicomStatus SopClassNotSupported = new DicomStatus(0x0122, DicomState.Failure, "Refused: SOP class not supported");
        private static readonly DicomStatus CannotUnderstand = new DicomStatus(0xC000, DicomState.Failure, "Error: cannot understand");

        private readonly List<StorageInstance> instances = new List<StorageInstance>();

        public StorageScu(string localAE, string remoteAE, string remoteHost, int remotePort)
        {
            ClientAETitle = localAE;
            RemoteAE = remoteAE;
            RemoteHost = remoteHost;
            RemotePort = remotePort;
        }

        public event EventHandler<StorageInstance> ImageStoreCompleted;

        public IList<StorageInstance> StorageInstanceList
        {
            get { return instances; }
        }

        public int SuccessSubOperations { get; private set; }

        public int WarningSubOperations { get; private set; }

        public int FailureSubOperations { get; private set; }

        public int RemainingSubOperations
        {
            get { return instances.Count(i => i.SendStatus == null); }
        }

        public void AddStorageInstance(StorageInstance instance)
        {
            instances.Add(instance);
        }

        public void AddStorageInstanceList(IList<StorageInstance> list)
        {
            instances.AddRange(list);
        }

        /// <summary>Sends on a worker thread; the callback gets a result whose AsyncState is the state given.</summary>
        public IAsyncResult BeginSend(AsyncCallback callback, object state)
        {
            var task = new Task(s => Send(), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            task.Start();
            return task;
        }

        public void EndSend(IAsyncResult result)
        {
            ((Task)result).Wait();
        }

        /// <summary>Opens the association, sends every instance and releases. ResultStatus is Failure (with
        /// FailureDescription) when the association fails or any instance is not stored.</summary>
        public void Send()
        {
            DicomAssociation association = null;
            var files = new Dictionary<StorageInstance, DicomFile>();
            try
            {
                foreach (StorageInstance instance in instances)
                {
                    try
                    {
                        files[instance] = instance.Load();
                    }
                    catch (Exception ex)
                    {
                        Complete(instance, CannotUnderstand, ex.Message);
                    }
                }
                association = Connect(ClientAETitle, RemoteAE, RemoteHost, RemotePort);
                foreach (StorageInstance instance in files.Keys)
                {
                    byte pcid = AssociationParameters.FindAcceptedAbstractSyntax(SopClass.GetSopClass(instance.SopClassUid));
                    if (pcid == 0)
                    {
                        Complete(instance, SopClassNotSupported, "The peer accepted no presentation context for " + instance.SopClassUid);
                        continue;
                    }
                    var request = new DicomMessage(null, files[instance].DataSet);
                    request.CommandField = DicomCommandField.CStoreRequest;
                    request.MessageId = NextMessageId();
                    request.Priority = DicomPriority.Medium;
                    request.AffectedSopClassUid = instance.SopClassUid;
                    request.AffectedSopInstanceUid = instance.SopInstanceUid;
                    association.SendMessage(pcid, request);
                    DicomMessage response = association.ReceiveMessage(out pcid);
                    if (response == null)
                    {
                        throw new DicomNetworkException("The peer released the association during C-STORE");
                    }
                    Complete(instance, response.Status, response.CommandSet[DicomTags.ErrorComment].GetString(0, null));
                }
                association.Release();
                association = null;
                ResultStatus = FailureSubOperations > 0 ? DicomState.Failure : WarningSubOperations > 0 ? DicomState.Warning : DicomState.Success;
                if (FailureSubOperations > 0)
                {
                    FailureDescription = string.Format("{0} of {1} instances not stored: {2}", FailureSubOperations, instances.Count,
                        instances.First(i => i.SendStatus != null && i.SendStatus.Status == DicomState.Failure).ExtendedFailureDescription);
                }
            }
            catch (Exception ex)
            {
                Fail(ex);
                if (association != null)
                {
                    association.Dispose();
                }
                foreach (StorageInstance instance in instances.Where(i => i.SendStatus == null).ToList())
                {
                    Complete(instance, DicomStatus.ProcessingFailure, ex.Message);
                }
            }
        }

        protected override void SetPresentationContexts()
        {
            foreach (string uid in instances.Where(i => i.SopClassUid != null).Select(i => i.SopClassUid).Distinct())
            {
                byte pcid = AssociationParameters.AddPresentationContext(SopClass.GetSopClass(uid));
                AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ExplicitVrLittleEndian);
                AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ImplicitVrLittleEndian);
            }
        }

        private void Complete(StorageInstance instance, DicomStatus status, string description)
        {
            instance.SendStatus = status;
            instance.ExtendedFailureDescription = description;
            if (status.Status == DicomState.Success)
            {
                SuccessSubOperations++;
            }
            else if (status.Status == DicomState.Warning)
            {
                WarningSubOperations++;
            }
            else
            {
                FailureSubOperations++;
            }
            ImageStoreCompleted?.Invoke(this, instance);
        }
    }
}
