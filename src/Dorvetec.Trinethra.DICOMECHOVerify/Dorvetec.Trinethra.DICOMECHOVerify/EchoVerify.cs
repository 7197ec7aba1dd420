/*
 * Sends one DICOM verification request from a local AE title to a remote AE and reduces the
 * outcome to true or false. Inputs are screened first, then a VerificationScu runs Verify once,
 * and exceptions are appended to log.txt rather than thrown. The finally block disposes and clears
 * the shared instance on every path.
 */
using System.IO;
using Pellucid.Dicom.Network.Scu;

namespace Dorvetec.Trinethra.DICOMECHOVerify
{
    class EchoVerify
    {
        static VerificationScu _verificationobject;
        public static bool ToEchoVerifyForSCU(string clientAETitle, string remoteAETitle,string remoteHostAddress, int remotePort)
        {
            
                try
                {
                    // Each text needs more than one non-blank character and the port needs at
                    // least two digits, so port 7 (text "7") returns false with no network call; a
                    // null text throws here and lands in the general catch.
                    if (clientAETitle.Trim().Length > 1 && remoteAETitle.Trim().Length > 1 && remoteHostAddress.Trim().Length > 1 && remotePort.ToString().Length > 1)
                    {
                        _verificationobject = new VerificationScu();
                        VerificationResult verificationResult =_verificationobject.Verify(clientAETitle, remoteAETitle,remoteHostAddress, int.Parse(remotePort.ToString()));
                    

                        if (verificationResult != VerificationResult.Success)
                        { return false; }
                        else
                        { return true; }
                    }
                    else { return false; }
                }
                catch (System.TypeInitializationException te)
                {

                    using (StreamWriter w = new StreamWriter("log.txt", true))
                    {
                        w.WriteLine("Info: " + te.Message);

                    }
                    return false;
                }
                catch (System.Exception ex)
                {

                    using (StreamWriter w = new StreamWriter("log.txt", true))
                    {
                        w.WriteLine("Info: " + ex.Message);

                    }
                    return false;
                }
                finally
                {
                    // Still null when the inputs were rejected or the constructor threw.
                    if (_verificationobject != null)
                    {
                        _verificationobject.Dispose();
                        _verificationobject = null;
                    }
                }
            
        }
    }
}
