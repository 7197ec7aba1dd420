/*
 * Runs the license deactivation program against a stub license server and checks what it sends and
 * logs. Both tests use the shared product folder under CommonApplicationData and delete the
 * license and log files in finally.
 */
using System;
using System.IO;
using Stubs.LicenseServer;
using Xunit;

namespace Trinethra.Tests.DeactivateLicense
{
    public class DeactivateLicenseTests
    {
        /// <summary>
        /// The program reads license.json from this folder and writes its log beside it.
        /// </summary>
        private static readonly string productFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NeoHD");
        private static readonly string logFile = Path.Combine(productFolder, "LicenseUinstallLog.log");
        private static readonly string licenseFile = Path.Combine(productFolder, "license.json");

        [Fact]
        public void DeactivationIsSentAndTheRefusalLogged()
        {
            Directory.CreateDirectory(productFolder);
            File.Delete(logFile);
            // A minimal license file whose activation code must reappear in the request path and
            // in the log.
            File.WriteAllText(licenseFile, "{\"ActivationCode\":\"ACT-2024-0001\",\"ProductName\":\"NeoHD\"}");
            try
            {
                // A stub server on a fixed port that records request lines and refuses the call;
                // the program must still exit with 0.
                using (var server = new RefusingLicenseServer(18471))
                {
                    Assert.Equal(0, ProgramRunner.Run("DeactivateLicense.exe", "NEOHD", out _));
                    Assert.Contains("PUT /license-management/license/update/ACT-2024-0001", server.Requests);
                }
                string log = File.ReadAllText(logFile);
                Assert.Contains("Calling Deactivation for the LicenseID  ACT-2024-0001", log);
                // The log must hold the DEACTIVATED status body and the 403 answer, but no
                // completion line, because the server refused.
                Assert.Contains("\"Status\" :\"DEACTIVATED\"", log);
                Assert.Contains("403", log);
                Assert.DoesNotContain("Completed Deactivation", log);
            }
            finally
            {
                File.Delete(licenseFile);
                File.Delete(logFile);
            }
        }

        [Fact]
        public void MissingLicenceFileIsLoggedAndNoArgumentDoesNothing()
        {
            Directory.CreateDirectory(productFolder);
            File.Delete(licenseFile);
            File.Delete(logFile);
            try
            {
                // With an empty argument the program prints nothing and creates no log.
                Assert.Equal(0, ProgramRunner.Run("DeactivateLicense.exe", "", out string quiet));
                Assert.Equal("", quiet);
                Assert.False(File.Exists(logFile));

                // A lowercase argument still reaches the license lookup, and with no license file
                // the log holds only the not-found line.
                Assert.Equal(0, ProgramRunner.Run("DeactivateLicense.exe", "neohd", out _));
                Assert.Equal("Licence file not found", File.ReadAllText(logFile).Trim());
            }
            finally
            {
                File.Delete(logFile);
            }
        }
    }
}
