/*
 * Runs the echo command-line program with calling AE, called AE, IP and port as arguments, and
 * judges the outcome only from its printed text. Echo requires exit code 0 and the closing prompt
 * in every case, failures included.
 */
using System.IO;
using Xunit;

namespace Trinethra.Tests.DICOMECHOVerify
{
    public class EchoVerifyTests
    {
        private const string Program = "Dorvetec.Trinethra.DICOMECHOVerify.exe";

        private static string Echo(string arguments)
        {
            Assert.Equal(0, ProgramRunner.Run(Program, arguments, out string output));
            Assert.Contains("Press Enter key to continue..", output);
            return output;
        }

        [Fact]
        public void EchoSucceedsAgainstStorescp()
        {
            using (var peer = new DcmtkPeer("storescp", "--aetitle PACS --ignore"))
            {
                string output = Echo("TRINETHRA PACS 127.0.0.1 " + peer.Port);
                Assert.Contains("ECHO-Successfull..", output);
                Assert.DoesNotContain("ECHO-failure..", output);
            }
        }

        [Fact]
        public void EchoFailsWhenThePeerRejectsTheCalledAETitleOrNothingListens()
        {
            string worklists = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(worklists, "WORKLIST"));
            try
            {
                using (var peer = new DcmtkPeer("wlmscpfs", "-dfp " + worklists))
                {
                    // wlmscpfs accepts WORKLIST because that folder exists under -dfp, and rejects
                    // the unknown called AE title WRONGAE.
                    Assert.Contains("ECHO-Successfull..", Echo("TRINETHRA WORKLIST 127.0.0.1 " + peer.Port));
                    Assert.Contains("ECHO-failure..", Echo("TRINETHRA WRONGAE 127.0.0.1 " + peer.Port));
                }
            }
            finally
            {
                Directory.Delete(worklists, true);
            }
            // With the peer gone, a free port gives a connection failure, which must also print
            // the failure text.
            Assert.Contains("ECHO-failure..", Echo("TRINETHRA PACS 127.0.0.1 " + DcmtkPeer.FreePort()));
        }

        [Fact]
        public void EchoRefusesAOneLetterAETitleBeforeCallingThePeer()
        {
            using (var peer = new DcmtkPeer("storescp", "--aetitle PACS --ignore"))
            {
                // A one-letter calling AE title must print failure, although the same kind of peer
                // accepts TRINETHRA in the first test.
                Assert.Contains("ECHO-failure..", Echo("T PACS 127.0.0.1 " + peer.Port));
            }
        }
    }
}
