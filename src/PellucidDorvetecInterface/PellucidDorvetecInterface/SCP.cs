/*
 * Starts and stops a DICOM Storage SCP that stores received objects under a chosen directory. Both
 * methods use the one static server object in _pellucidscp, so StopSCP acts on the server that
 * StartSCP configured. Failures appear as message boxes rather than exceptions.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Pellucid.Common.Dicom;
using Pellucid.Configuration;
using Pellucid.Dicom;
using Pellucid.SCP;
using Pellucid.StorageSCP;

namespace PellucidDorvetecInterface
{
    public class SCP
    {
        public static PellucidSCP _pellucidscp = new PellucidSCP();

        /// <summary>
        /// Last storage directory passed to StartSCP; it is created on disk if it does not exist.
        /// </summary>
        public static string _storagedirectory = string.Empty;//Store Directory

        public static void StartSCP(string localAETitle, string remoteAETitle, string ipAddress, int portNumber, ref string errorString, string storageDir)
        {
            try
            {
                // portNumber.ToString() is never empty, so only the three strings decide this; a
                // null string throws here and the catch shows it.
                if ((localAETitle.Trim().Length > 0) &&
                        (ipAddress.Trim().Length > 0) &&
                    (portNumber.ToString().Length > 0) &&
                        (storageDir.Trim().Length > 0))
                {
                    _storagedirectory = storageDir;
                    if (!Directory.Exists(_storagedirectory))
                        Directory.CreateDirectory(_storagedirectory);

                    //Start Storage SCP 
                    _pellucidscp.EndOfStudy = true;
                    _pellucidscp.StorageDirectory = storageDir;
                    // The server reports a start failure through errorString by reference; a null
                    // or empty value afterwards is taken as success.
                    _pellucidscp.StartStoreSCP(localAETitle, remoteAETitle, ipAddress, portNumber, ref errorString);

                    if (string.IsNullOrEmpty(errorString))
                    {
                        MessageBox.Show("Storage SCP Server successfully started", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("Storage SCP Server unable to start:" + errorString + Environment.NewLine + portNumber, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Please fill necessary details", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error StartSCP:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void StopSCP(string PortNumber)
        {
            try
            {
                // The success message is shown whenever StopStoreSCP returns without throwing.
                _pellucidscp.StopStoreSCP(PortNumber);
                MessageBox.Show("Storage SCP Server successfully stopped", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error StopSCP:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

    }
}
