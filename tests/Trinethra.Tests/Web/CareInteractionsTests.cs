/*
 * Checks the web client against local stub servers. Each test takes a free port and starts a stub
 * inside a using block, so the stub stops before the test ends. Ping and Authenticate return tasks
 * that the tests block on with Result and compare with WebResponseCode. The internet check returns
 * a bool that follows the live answer.
 */
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using Stubs.LicenseServer;
using Stubs.TeleServer;
using Xunit;

namespace Trinethra.Tests.Web
{
    public class CareInteractionsTests
    {
        [Fact]
        public void PingReachesTheTeleServer()
        {
            // A fresh port per test keeps the stubs of different tests apart.
            int port = DcmtkPeer.FreePort();
            using (new TeleServer(port, "drrao", "s3cret"))
            {
                Assert.Equal(WebResponseCode.SUCCESS, DorvetecCareInteractions.Ping("http://127.0.0.1:" + port).Result);
            }
        }

        [Fact]
        public void AuthenticateSucceedsOnlyForTheServersUser()
        {
            int port = DcmtkPeer.FreePort();
            using (new TeleServer(port, "drrao", "s3cret"))
            {
                string url = "http://127.0.0.1:" + port;
                Assert.Equal(WebResponseCode.SUCCESS, DorvetecCareInteractions.Authenticate(url, "drrao", "s3cret").Result);
                // A wrong password comes back as PING_ERROR, not as a separate authentication
                // code.
                Assert.Equal(WebResponseCode.PING_ERROR, DorvetecCareInteractions.Authenticate(url, "drrao", "wrong").Result);
            }
        }

        [Fact]
        public void InternetCheckIsTrueOnlyForAnOkAnswer()
        {
            int port = DcmtkPeer.FreePort();
            using (new TeleServer(port, "drrao", "s3cret"))
            {
                Assert.True(DorvetecCareInteractions.IsInternetAvailable("http://127.0.0.1:" + port + "/AP-foruscare-service/app/ping"));
            }
            // The same URL turns false once the stub is disposed, so the result is not cached from
            // the earlier call.
            Assert.False(DorvetecCareInteractions.IsInternetAvailable("http://127.0.0.1:" + port + "/AP-foruscare-service/app/ping"));
        }

        [Fact]
        public void InternetCheckStaysTrueWhenRepeated()
        {
            int port = DcmtkPeer.FreePort();
            using (new TeleServer(port, "drrao", "s3cret"))
            {
                // Repeated checks against one stub keep succeeding, so a call leaves nothing
                // behind that breaks the next.
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(DorvetecCareInteractions.IsInternetAvailable("http://127.0.0.1:" + port + "/AP-foruscare-service/app/ping"));
                }
            }
        }

        [Fact]
        public void LicenceDataIsRefused()
        {
            int port = DcmtkPeer.FreePort();
            using (var server = new RefusingLicenseServer(port))
            {
                string url = "http://127.0.0.1:" + port + "/license-management/license/";
                // A refused request gives null, and the stub records that the key was appended to
                // the base URL as a GET path.
                Assert.Null(DorvetecCareInteractions.GetApplicationLicenseData(url, "ACT-2024-0001", "client", "secret"));
                Assert.Contains("GET /license-management/license/ACT-2024-0001", server.Requests);
            }
        }

        [Fact]
        public void PingToAServerThatIsDownIsAPingError()
        {
            // Nothing listens on a freshly found free port, so this URL is down.
            string url = "http://127.0.0.1:" + DcmtkPeer.FreePort();
            // A connection failure becomes PING_ERROR rather than an exception.
            Assert.Equal(WebResponseCode.PING_ERROR, DorvetecCareInteractions.Ping(url).Result);
        }
    }
}
