/*
 * Starts a TeleServer on a port from DcmtkPeer.FreePort and checks that Util.IsInternetAvailable
 * returns true for its ping address on each of three calls in a row.
 */
using Stubs.TeleServer;
using Xunit;

namespace Trinethra.Tests.Com
{
    public class UpgradeCheckTests
    {
        [Fact]
        public void AvailabilityCheckStaysTrueWhenRepeated()
        {
            int port = DcmtkPeer.FreePort();
            using (new TeleServer(port, "drrao", "s3cret"))
            {
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(Dorvetec.Trinethra.Com.Util.IsInternetAvailable("http://127.0.0.1:" + port + "/AP-foruscare-service/app/ping"));
                }
            }
        }
    }
}
