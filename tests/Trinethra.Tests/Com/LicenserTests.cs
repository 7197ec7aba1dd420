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
    }
}
