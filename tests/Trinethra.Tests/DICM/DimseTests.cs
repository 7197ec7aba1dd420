/*
 * Exercises the DIMSE client calls (verify, storage push, worklist query and study find) against
 * real dcmtk programs that DcmtkPeer starts on local ports. Each test builds its own DICOM files
 * by writing dcmdump-style text and converting it with dump2dcm. The files go into a random
 * temporary folder that the constructor creates and Dispose removes, and xUnit makes a new
 * instance of the class for each test. TLS cases pair DcmtkPeer with TlsCertificate, and add
 * TlsFront when the dcmtk program has no TLS of its own. The calling node is the TRINETHRA AE
 * title held in me, and Node builds the called node from the AE title and port under test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dicom;
using Dorvetec.Trinethra.DICM;
using Dorvetec.Trinethra.DICM.Data;
using Xunit;

namespace Trinethra.Tests.DICM
{
    public class DimseTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder for each test instance, so files from other tests or runs are not
        /// seen; Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The calling side in every DIMSE call below. The worklist test expects its AE title to
        /// act as the station filter, since item c, scheduled for station OTHER, is left out.
        /// </summary>
        private readonly DicmServiceClass me = new DicmServiceClass { AET = "TRINETHRA" };

        public DimseTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The remote node on loopback; the port comes from the DcmtkPeer or TlsFront that the test
        /// started.
        /// </summary>
        private static DicmServiceClass Node(string aet, int port)
        {
            return new DicmServiceClass { AET = aet, IP = "127.0.0.1", Port = port };
        }

        /// <summary>Writes a DICOM file from dcmdump-style lines with dcmtk's dump2dcm.</summary>
        private string Dcm(string path, params string[] lines)
        {
            // dump2dcm reads the tag lines from a text file beside the target, and +te asks for
            // explicit VR little endian output. The exit code must be 0, so a malformed line fails
            // here rather than later in a DIMSE call.
            string dump = path + ".txt";
            File.WriteAllLines(dump, lines);
            using (Process process = Process.Start(new ProcessStartInfo("dump2dcm", "+te " + dump + " " + path) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            // The text dump is removed once converted; the returned path is the .dcm file itself.
            File.Delete(dump);
            return path;
        }

        private string Image(string name, string patientId, string studyUid)
        {
            return Dcm(Path.Combine(folder, name),
                "(0008,0016) UI [1.2.840.10008.5.1.4.1.1.77.1.5.1]",
                "(0008,0018) UI [" + studyUid + ".1.1]",
                "(0008,0020) DA [20240105]",
                "(0008,0060) CS [OP]",
                "(0010,0010) PN [Rao^Meera]",
                "(0010,0020) LO [" + patientId + "]",
                "(0020,000d) UI [" + studyUid + "]",
                "(0020,000e) UI [" + studyUid + ".1]");
        }

        /// <summary>
        /// Writes a .wl file inside the AE title folder that wlmscpfs reads, with one scheduled
        /// procedure step item nested in the sequence. The station AE title and start date in that
        /// item are what the query filters on. The study UID ends in patientId.Length, so P1, P22,
        /// P333 and P4444 give 2, 3, 4 and 5, and every item gets its own UID.
        /// </summary>
        private void WorklistItem(string dir, string name, string patientId, string station, string date)
        {
            Dcm(Path.Combine(dir, name + ".wl"),
                "(0008,0050) SH [ACC" + patientId + "]",
                "(0010,0010) PN [Rao^Meera]",
                "(0010,0020) LO [" + patientId + "]",
                "(0010,0040) CS [F]",
                "(0020,000d) UI [1.2.826.0.1.3680043.9.1709." + patientId.Length + "]",
                "(0032,1060) LO [Fundus]",
                "(0040,0100) SQ (Sequence with undefined length #=1)",
                "(fffe,e000) na (Item with undefined length #=1)",
                "(0040,0001) AE [" + station + "]",
                "(0008,0060) CS [OP]",
                "(0040,0002) DA [" + date + "]",
                "(0040,0003) TM [093000]",
                "(0040,0006) PN [Iyer^Anil]",
                "(0040,0007) LO [Fundus photo]",
                "(0040,0009) SH [SPS" + patientId + "]",
                "(fffe,e00d) na (ItemDelimitationItem)",
                "(fffe,e0dd) na (SequenceDelimitationItem)",
                "(0040,1001) SH [RP" + patientId + "]");
        }

        /// <summary>
        /// C-ECHO against storescp, where --ignore makes storescp receive data without storing it.
        /// Verify reports the outcome as a status string.
        /// </summary>
        [Fact]
        public async Task VerifyAnswersSuccessFromStorescp()
        {
            using (var peer = new DcmtkPeer("storescp", "--aetitle PACS --ignore"))
            {
                Assert.Equal("Success", await DIMSE.Verify(Node("PACS", peer.Port), me));
            }
        }

        [Fact]
        public async Task PushFilesToStorageStoresTheFilesOverTls()
        {
            // storescp writes each received object into this folder (-od), so the file names
            // afterwards show what arrived.
            string received = Path.Combine(folder, "received");
            Directory.CreateDirectory(received);
            var files = new List<string> { Image("a.dcm", "P1", "1.2.3.10"), Image("b.dcm", "P2", "1.2.3.20") };
            // The trusted certificate sits in the Mono trust store for the length of the using
            // block, so the client accepts the TLS certificate that storescp presents.
            using (var certificate = new TlsCertificate(true))
            using (var peer = new DcmtkPeer("storescp", certificate.DcmtkOptions + " --aetitle PACS -od " + received))
            {
                await DIMSE.PushFilesToStorage(files, Node("PACS", peer.Port), me);
            }
            Assert.Equal(new[] { "OPb.1.2.3.10.1.1", "OPb.1.2.3.20.1.1" }, Directory.GetFiles(received).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public async Task PushFilesToStorageFailsWhenThePeerCannotStoreTheFile()
        {
            string received = Path.Combine(folder, "received");
            Directory.CreateDirectory(received);
            var files = new List<string> { Image("a.dcm", "P1", "1.2.3.10") };
            using (var certificate = new TlsCertificate(true))
            using (var peer = new DcmtkPeer("storescp", certificate.DcmtkOptions + " --aetitle PACS -od " + received))
            {
                // The output folder exists while storescp starts and is removed before the push,
                // so the store itself fails. PushFilesToStorage is expected to turn that failed
                // store into InvalidOperationException.
                Directory.Delete(received);
                await Assert.ThrowsAsync<InvalidOperationException>(() => DIMSE.PushFilesToStorage(files, Node("PACS", peer.Port), me));
            }
        }

        [Fact]
        public async Task PushFilesToStorageFailsWhenThePeerHasNoTlsOrAnUntrustedCertificate()
        {
            var files = new List<string> { Image("a.dcm", "P1", "1.2.3.10") };
            // storescp here runs without TLS, so the client's TLS connection cannot be set up.
            // ThrowsAnyAsync accepts any exception type, derived ones included.
            using (var peer = new DcmtkPeer("storescp", "--aetitle PACS --ignore"))
            {
                await Assert.ThrowsAnyAsync<Exception>(() => DIMSE.PushFilesToStorage(files, Node("PACS", peer.Port), me));
            }
            // Same TLS setup as the success case, but the certificate is not added to the trust
            // store, so the client must refuse it.
            using (var certificate = new TlsCertificate(false))
            using (var peer = new DcmtkPeer("storescp", certificate.DcmtkOptions + " --aetitle PACS --ignore"))
            {
                await Assert.ThrowsAnyAsync<Exception>(() => DIMSE.PushFilesToStorage(files, Node("PACS", peer.Port), me));
            }
        }

        [Fact]
        public async Task GetWorkListReturnsTheItemsScheduledForThisStationInTheRange()
        {
            // Scheduled dates are written as DICOM DA strings relative to today, so the expected
            // result does not change with the day the test runs.
            string today = DateTime.Today.ToString("yyyyMMdd");
            Directory.CreateDirectory(Path.Combine(folder, "WORKLIST"));
            // wlmscpfs serves the WORKLIST AE title from the folder of that name under -dfp, and
            // the empty lockfile is created beside the .wl files for it.
            File.WriteAllText(Path.Combine(folder, "WORKLIST", "lockfile"), string.Empty);
            // Against the range from yesterday to today plus 23 hours, a (today, this station) and
            // b (yesterday, this station) match. c is today but for station OTHER, and d lies nine
            // days back, outside the range.
            WorklistItem(Path.Combine(folder, "WORKLIST"), "a", "P1", "TRINETHRA", today);
            WorklistItem(Path.Combine(folder, "WORKLIST"), "b", "P22", "TRINETHRA", DateTime.Today.AddDays(-1).ToString("yyyyMMdd"));
            WorklistItem(Path.Combine(folder, "WORKLIST"), "c", "P333", "OTHER", today);
            WorklistItem(Path.Combine(folder, "WORKLIST"), "d", "P4444", "TRINETHRA", DateTime.Today.AddDays(-9).ToString("yyyyMMdd"));
            // SearchList carries the modality and date range of the query; the range runs from
            // yesterday at midnight to 23:00 today.
            var search = new SearchList { Modality = "OP", ScheduledDateTime = new DicomDateRange(DateTime.Today.AddDays(-1), DateTime.Today.AddHours(23)) };
            using (var peer = new DcmtkPeer("wlmscpfs", "-dfp " + folder))
            {
                List<DicomDataset> worklist = await DIMSE.GetWorkList(Node("WORKLIST", peer.Port), me, search);
                // Only patient IDs are compared, after sorting, so the order of the results does
                // not matter.
                Assert.Equal(new[] { "P1", "P22" }, worklist.Select(d => d.GetSingleValueOrDefault(DicomTag.PatientID, string.Empty)).OrderBy(p => p));
                DicomDataset first = worklist.Single(d => d.GetSingleValueOrDefault(DicomTag.PatientID, string.Empty) == "P1");
                Assert.Equal("Rao^Meera", first.GetSingleValueOrDefault(DicomTag.PatientName, string.Empty));
                // The step's date and time come back inside the first sequence item; 093000 in the
                // file reads as 9:30.
                DicomDataset sps = first.GetSequence(DicomTag.ScheduledProcedureStepSequence).First();
                Assert.Equal(DateTime.Today, sps.GetSingleValueOrDefault(DicomTag.ScheduledProcedureStepStartDate, new DateTime()));
                Assert.Equal(new TimeSpan(9, 30, 0), sps.GetSingleValueOrDefault(DicomTag.ScheduledProcedureStepStartTime, new DateTime()).TimeOfDay);
            }
        }

        [Fact]
        public async Task GetC_FindReturnsTheStudiesOfThePatientOverTls()
        {
            // dcmqrscp answers from an index database, so dcmqridx adds each image to the index in
            // db before the server starts.
            string db = Path.Combine(folder, "db");
            Directory.CreateDirectory(db);
            foreach (string file in new[] { Image("db/a.dcm", "P1", "1.2.3.10"), Image("db/b.dcm", "P2", "1.2.3.20"), Image("db/c.dcm", "P1", "1.2.3.30") })
            {
                Process.Start(new ProcessStartInfo("dcmqridx", db + " " + file) { UseShellExecute = false }).WaitForExit();
            }
            string config = Path.Combine(folder, "dcmqrscp.cfg");
            // A minimal dcmqrscp configuration with empty host and vendor tables and one AE,
            // QRSCP, whose storage area is db; QRSCP is the called AE title used below.
            File.WriteAllLines(config, new[] { "MaxPDUSize = 16384", "MaxAssociations = 4", "HostTable BEGIN", "HostTable END", "VendorTable BEGIN", "VendorTable END", "AETable BEGIN", "QRSCP " + db + " RW (10, 100mb) ANY", "AETable END" });
            // dcmqrscp speaks plain TCP, so TlsFront accepts TLS with the trusted certificate and
            // relays to it, and the client connects to front.Port.
            using (var certificate = new TlsCertificate(true))
            using (var peer = new DcmtkPeer("dcmqrscp", "--single-process -c " + config))
            using (var front = new TlsFront(certificate.Certificate, peer.Port))
            {
                List<DicomDataset> studies = await DIMSE.GetC_Find(Node("QRSCP", front.Port), me, "P1");
                Assert.Equal(new[] { "1.2.3.10", "1.2.3.30" }, studies.Select(d => d.GetSingleValueOrDefault(DicomTag.StudyInstanceUID, string.Empty)).OrderBy(u => u));
                // Each study's StudyDate must equal the DA value Image writes, read back as a
                // DateTime.
                Assert.All(studies, d => Assert.Equal(new DateTime(2024, 1, 5), d.GetSingleValueOrDefault(DicomTag.StudyDate, new DateTime())));
            }
        }

        [Fact]
        public async Task EveryCallThrowsWhenNothingListensOrThePeerRejectsTheCall()
        {
            // FreePort gives a port nothing listens on, so each call fails at connect time with
            // SocketException or a subtype of it.
            DicmServiceClass down = Node("PACS", DcmtkPeer.FreePort());
            await Assert.ThrowsAnyAsync<SocketException>(() => DIMSE.Verify(down, me));
            await Assert.ThrowsAnyAsync<SocketException>(() => DIMSE.PushFilesToStorage(new List<string> { Image("a.dcm", "P1", "1.2.3.10") }, down, me));
            await Assert.ThrowsAnyAsync<SocketException>(() => DIMSE.GetWorkList(down, me, new SearchList()));
            await Assert.ThrowsAnyAsync<SocketException>(() => DIMSE.GetC_Find(down, me, "P1"));
            // wlmscpfs starts on a folder with no WRONGAE subfolder. Calling it as WRONGAE makes
            // it reject the association, and GetWorkList must surface that as the
            // association-rejected exception.
            Directory.CreateDirectory(Path.Combine(folder, "WORKLIST"));
            using (var peer = new DcmtkPeer("wlmscpfs", "-dfp " + folder))
            {
                await Assert.ThrowsAsync<Pellucid.Dicom.Network.DicomAssociationRejectedException>(() => DIMSE.GetWorkList(Node("WRONGAE", peer.Port), me, new SearchList()));
            }
        }
    }
}
