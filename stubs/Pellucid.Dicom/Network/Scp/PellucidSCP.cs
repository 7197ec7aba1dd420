// Replacement for the toolkit's storage SCP (Pellucid.SCP, Pellucid.StorageSCP): a C-STORE SCP that accepts every
// SOP class proposed and writes each instance it receives as a Part-10 file into the storage directory.
using System;
using System.Collections.Generic;
using System.IO;
using Pellucid.Common.Dicom;
using Pellucid.Dicom;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Scp;
using Pellucid.StorageSCP;

namespace Pellucid.SCP
{
    public class PellucidSCP
    {
        private readonly Dictionary<int, DicomListener> listeners = new Dictionary<int, DicomListener>();

        /// <summary>Set by the caller before starting; kept for the caller (each instance is written as it arrives).</summary>
        public bool EndOfStudy { get; set; }

        public string StorageDirectory { get; set; }

        /// <summary>Starts listening; a failure is given back in err.</summary>
        public void StartStoreSCP(string localAE, string remoteAE, string ip, int port, ref string err)
        {
            try
            {
                var writer = new StorageFileWriter(StorageDirectory);
                var listener = new DicomListener(localAE, port, null, writer.Store);
                listener.Start();
                lock (listeners)
                {
                    listeners[port] = listener;
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
        }

        public void StopStoreSCP(string port)
        {
            int number = Convert.ToInt32(port);
            lock (listeners)
            {
                DicomListener listener;
                if (listeners.TryGetValue(number, out listener))
                {
                    listener.Stop();
                    listeners.Remove(number);
                }
            }
        }
    }
}

namespace Pellucid.StorageSCP
{
    /// <summary>Writes each C-STORE data set to a Part-10 file and answers with its status.</summary>
    public class StorageFileWriter
    {
        private static readonly DicomStatus OutOfResources = new DicomStatus(0xA700, DicomState.Failure, "Refused: out of resources");

        private readonly string directory;

        public StorageFileWriter(string directory)
        {
            this.directory = directory;
        }

        public void Store(DicomAssociation association, byte pcid, DicomMessage message)
        {
            if (message.CommandField != DicomCommandField.CStoreRequest)
            {
                association.SendMessage(pcid, message.CreateResponse((DicomCommandField)((ushort)message.CommandField | 0x8000), new DicomStatus(0x0211, DicomState.Failure, "Unrecognized operation")));
                return;
            }
            DicomStatus status = DicomStatus.Success;
            try
            {
                Directory.CreateDirectory(directory);
                var file = new DicomFile(null, new DicomAttributeCollection(), message.DataSet);
                file.MediaStorageSopClassUid = message.AffectedSopClassUid;
                file.MediaStorageSopInstanceUid = message.AffectedSopInstanceUid;
                file.TransferSyntax = TransferSyntax.ExplicitVrLittleEndian;
                file.Save(Path.Combine(directory, message.AffectedSopInstanceUid + ".dcm"));
                Platform.Log(LogLevel.Info, "Stored {0} from {1}", message.AffectedSopInstanceUid, association.Parameters.CallingAE);
            }
            catch (Exception ex)
            {
                Platform.Log(LogLevel.Error, "Storing {0} failed: {1}", message.AffectedSopInstanceUid, ex.Message);
                status = OutOfResources;
            }
            association.SendMessage(pcid, message.CreateResponse(DicomCommandField.CStoreResponse, status));
        }
    }
}
