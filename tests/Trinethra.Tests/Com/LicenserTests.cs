/*
 * Checks Licenser for one product name. With its license file deleted, the status is NotExists. An
 * activation against a RefusingLicenseServer on a local port returns Failed and leaves no file
 * behind, and after MockFeatures no feature, license type or upgrade is granted. The second test
 * writes a license entry whose key is made with LicenseKeyGenerator.Encrypt from a hand-built
 * string and expects TamperingExists.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Dorvetec.Trinethra.Com;
using Stubs.LicenseServer;
using Xunit;

namespace Trinethra.Tests.Com
{
    public class LicenserTests
    {
        [Fact]
        public void StartStaysBehindTheLicenceWhenTheServerRefuses()
        {
            const string product = "TrinethraLicenceCheck";
            var licenseFile = Licenser.GetLicenseFilePath(product);
            File.Delete(licenseFile);

            Assert.Equal(LicenseStatus.NotExists, Licenser.GetLicenseStatus(product));
            Assert.False(Licenser.DoesLicenseExist(product));

            // Binding to port 0 lets the operating system choose a free loopback port. The
            // listener is stopped once the port is read, so the server can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new RefusingLicenseServer(port))
            {
                var content = new LicenseContent { Url = "http://127.0.0.1:" + port + "/", ActivationCode = "ACT-1", LicenseKey = "AAAA" };
                Assert.Equal(ErrorCode.Failed, Licenser.ActivateLicense(content));
            }
            Assert.False(File.Exists(licenseFile));

            Licenser.MockFeatures();
            Assert.False(Licenser.IsFeatureActive("DF"));
            Assert.Equal(LicenseType.None, Licenser.GetLicenseType());
            Assert.True(Licenser.HasLicenseExpired(LicenseType.StandAlone));
            Assert.False(Licenser.CanAllowUpgrade(LicenseType.StandAlone));
        }

        [Fact]
        public void HandWrittenLicencesAreRefused()
        {
            const string product = "TrinethraLicenceCheck";
            Licenser.GetLicenseStatus(product);
            const string features = "~DF=2099-01-01,TM=2099-01-01";

            // A key made with the settings encryption, its pass phrase given as the activation code.
            const string passPhrase = "Dorvetec.Trinethra.Settings";
            Licenser.AddLicenseDataToFile(new LicenseContent { ProductName = product, DeviceId = "PC-1", ActivationCode = passPhrase,
                LicenseKey = LicenseKeyGenerator.Encrypt("~" + passPhrase + "~" + product + "|1|1|SINGLE|PC-1|M" + features) });
            Assert.Equal(LicenseStatus.TamperingExists, Licenser.GetLicenseStatus(product));
            // Both tests use the same product name, so the file written here is deleted before the
            // next run.
            File.Delete(Licenser.GetLicenseFilePath(product));
        }
    }
}
