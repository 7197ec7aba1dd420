/*
 * Checks DICOM connectivity to a remote node with a C-ECHO and reports the result in a message
 * box. The one static method checks its inputs, builds a verification client in a static field and
 * calls Verify. Its finally block disposes that client and resets the field to null, so each call
 * starts with a new client.
 */
using System;
using System.Windows.Forms;

using Pellucid.Dicom.Network.Scu;

namespace PellucidDorvetecInterface
{
    public class EchoVerify
    {
        /// <summary>
        /// Holds the client only for one call; the finally block nulls it so no disposed client is
        /// left in the field.
        /// </summary>
        private static VerificationScu _verificationobject = null;
        public static void ToEchoVerifyForSCU(string clientAETitle, string remoteAETitle, string remoteHostAddress, int remotePort)
        {
            VerificationResult result;

            try
            {
                // Each text must be longer than one character after trimming, and the port must
                // print as at least two characters: 104 gives "104" and passes, while 5 gives "5"
                // and shows the prompt. A null title throws here and is shown by the catch.
                if (clientAETitle.Trim().Length > 1 &&
                    remoteAETitle.Trim().Length > 1 &&
                   remoteHostAddress.Trim().Length > 1 &&
                    remotePort.ToString().Length > 1)
                {
                    _verificationobject = new VerificationScu();

                    result = _verificationobject.Verify(clientAETitle, remoteAETitle, remoteHostAddress, System.Int32.Parse(remotePort.ToString()));

                    // Result is OK
                    if (result == VerificationResult.Success)
                    {
                        MessageBox.Show("C-ECHO Verification Successfull", "Information", MessageBoxButtons.OK,
                                        MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                    // Some error has occured
                    else
                    {
                        MessageBox.Show("C-ECHO Failure", "Error", MessageBoxButtons.OK,
                                         MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }
                }
                else
                {
                    MessageBox.Show("Please select your server name", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error ToEchoVerifyForSCU:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            finally
            {
                // Runs after success, failure or a caught exception; on the prompt path the field
                // is still null and nothing is disposed.
                if (_verificationobject != null)
                {
                    _verificationobject.Dispose();
                    _verificationobject = null;
                }
            }
        }

    }
}
