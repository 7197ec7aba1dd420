/*
 * Starts and stops the Query/Retrieve DICOM listener and points its query handler at a studies XML
 * file. QueryRetrieveStart starts listening on the given AE title and port through
 * DicomServerBase, reads its _started flag for the outcome, and then sets
 * QRScpExtension.QRStudiesXmlFilePath. QueryRetrieveStop stops the listener on a port given as
 * text.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;


using Pellucid.Common.Dicom;
using Pellucid.Query_Retrieve;


namespace PellucidDorvetecInterface
{
    public class QueryRetrieveSCP
    {

        public static void QueryRetrieveStart(string QueryStudiesXMLFilePath, string aeTitle, string host, int port)
        {
            Platform.Log(LogLevel.Information, "Using app data folder: " + QueryStudiesXMLFilePath, null);
            // A folder "data" gives "data\QueryStudies.xml" on Windows.
            string xmlPath = (Path.Combine(QueryStudiesXMLFilePath, "QueryStudies.xml"));
            try
            {
                // An int's ToString is never empty, so only an aeTitle or host equal to "" stops
                // the start; null or whitespace values pass this check.
                if (aeTitle == string.Empty || host == string.Empty || port.ToString() == string.Empty)
                {
                    MessageBox.Show("AETitle / Host Address / Port Number cannot be empty", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    Platform.Log(LogLevel.Information, "Query Retrieve DICOM Server version: " + Assembly.GetExecutingAssembly().GetName().Version, "Query Retrieve SCP DICOM Server version: " + Assembly.GetExecutingAssembly().GetName().Version);
                    DicomServerBase.StartListening(aeTitle, port);

                    // Success is read from the static flag after StartListening returns rather
                    // than from a return value.
                    if (DicomServerBase._started)
                    {
                        MessageBox.Show("Server successfully started", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("Unexpected error starting to listen on:" + port, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // Set whether or not the listener started.
                    QRScpExtension.QRStudiesXmlFilePath = xmlPath;


                }
            }
            catch (Exception ex)
            {
                Platform.Log(LogLevel.Error, "Query Retrieve SCP DICOM Server version: " + Assembly.GetExecutingAssembly().GetName().Version, "Query Retrieve SCP DICOM Server version: " + ex.Message.ToString());

                MessageBox.Show("Error Start Scp:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Unlike the stop method, errors here are shown and then rethrown to the caller.
                throw;
            }

        }

        public static void QueryRetrieveStop(string portnumber)
        {
            try
            {
                if (!string.IsNullOrEmpty(portnumber))
                {
                    // A non-numeric port makes Convert.ToInt32 throw, which the catch shows; the
                    // success box appears whenever StopListening returns normally.
                    DicomServerBase.StopListening(Convert.ToInt32(portnumber));
                    MessageBox.Show("Server successfully stopped", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Unable to stop the server.Invalid port number", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Query Retrieve Stop Scp:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
