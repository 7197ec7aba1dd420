/*
 * Sends every .dcm file of one study to a remote DICOM node as a C-STORE client, asynchronously.
 * StorageSCUSend asks the _objCheckStudyPath delegate for the study's folder, builds a
 * StorageInstance for each file found, registers a per-file completion handler and calls
 * BeginSend. Control returns at once, and SendComplete later reports the overall result and
 * disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Scu;

namespace PellucidDorvetecInterface
{
    public class SCU
    {
        /// <summary>
        /// Must be assigned by the host before a send: it maps a study instance UID to the folder
        /// holding its files, and invoking it while null throws, which the catch reports.
        /// </summary>
        public delegate string delCheckStudyPath(string StudyInstanceUid);
        public static delCheckStudyPath _objCheckStudyPath;

        public static string _xmlpathquerystudies = string.Empty;
        public static string _pathfile = string.Empty;
        public static string _xmlpath = string.Empty;

        public static void StorageSCUSend(string localAetitle, string RemoteAetitle, string RemoteHostAddress, string RemotePort, string StudyInstanceUid)
        {
            try
            {
                // Each text must be longer than one character after trimming; RemotePort is not
                // checked here and is only converted when the client is built.
                if ((localAetitle.Trim().Length > 1) && (RemoteAetitle.Trim().Length > 1) &&
                    (RemoteHostAddress.Trim().Length > 1) &&
                    !string.IsNullOrEmpty(StudyInstanceUid)
                    )
                {
                    // This local is a separate variable from the static _pathfile field, which
                    // stays unchanged.
                    string _pathfile = _objCheckStudyPath(StudyInstanceUid);
                    //Generate StorageSCu List 
                    string[] allfiles = Directory.GetFiles(_pathfile, "*.dcm");
                    List<StorageInstance> instancelist = new List<StorageInstance>();
                    // A folder with no .dcm files gives an empty list, which is still handed to
                    // the client.
                    foreach (string strfile in allfiles)
                    {
                        StorageInstance _objstorage = new StorageInstance(strfile);
                        instancelist.Add(_objstorage);
                    }
                    IList<StorageInstance> list = instancelist;

                    // A non-numeric RemotePort throws here, before the client exists.
                    StorageScu multiStoreSpecifiedSCU = new StorageScu(localAetitle, RemoteAetitle, RemoteHostAddress, Convert.ToInt32(RemotePort));
                    multiStoreSpecifiedSCU.ImageStoreCompleted += new EventHandler<StorageInstance>(storageScu_StoreCompleted);
                    multiStoreSpecifiedSCU.AddStorageInstanceList(list);
                    // The client is passed as async state so SendComplete can recover it; this
                    // method returns before the send finishes, so the outcome is reported from
                    // SendComplete rather than the catch below.
                    IAsyncResult ar = multiStoreSpecifiedSCU.BeginSend(new AsyncCallback(SendComplete), multiStoreSpecifiedSCU);
                }
                else
                {
                    MessageBox.Show("Please provide necessary details", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Send:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Raised once per stored file; it only writes that file's send status to the debug output.
        /// </summary>
        private static void storageScu_StoreCompleted(object sender, StorageInstance e)
        {
            StorageScu scu = (StorageScu)sender;
            System.Diagnostics.Debug.Write(e.SendStatus);
        }

        private static void SendComplete(IAsyncResult ar)
        {
            try
            {
                StorageScu storagescu = (StorageScu)ar.AsyncState;
                System.Diagnostics.Debug.Write(storagescu.SuccessSubOperations);

                // With no failure description, each result state, Failure included, shows the same
                // information box naming the state; only a non-empty FailureDescription gives the
                // error box.
                if (string.IsNullOrEmpty(storagescu.FailureDescription))
                {

                    if (storagescu.ResultStatus == DicomState.Success)
                        MessageBox.Show("Dicom Scu success :" + storagescu.ResultStatus, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (storagescu.ResultStatus == DicomState.Warning)
                        MessageBox.Show("Dicom Scu success :" + storagescu.ResultStatus, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (storagescu.ResultStatus == DicomState.Cancel)
                        MessageBox.Show("Dicom Scu success :" + storagescu.ResultStatus, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (storagescu.ResultStatus == DicomState.Failure)
                        MessageBox.Show("Dicom Scu success :" + storagescu.ResultStatus, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (storagescu.ResultStatus == DicomState.Pending)
                        MessageBox.Show("Dicom Scu success :" + storagescu.ResultStatus, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (storagescu != null)
                        storagescu.Dispose();
                }


                if (!string.IsNullOrEmpty(storagescu.FailureDescription))
                {
                    MessageBox.Show("Dicom Scu Failure " + storagescu.FailureDescription.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (storagescu != null)
                        storagescu.Dispose();

                }

            }
            catch
            {

            }
            finally
            {
                // Forces a full garbage collection after each completed send, even when the empty
                // catch above has swallowed an exception from the reporting code.
                GC.Collect();
            }
        }
    }
}
