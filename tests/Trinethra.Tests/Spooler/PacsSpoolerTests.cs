using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Spooler;
using Newtonsoft.Json;
using Xunit;

namespace Trinethra.Tests.Spooler
{
    /// <summary>
    /// The spooler's PACS path. No SQL Server runs here, so the store settings are set as InitPacs sets them from the
    /// NetworkConfigurations row, files are handed to SCU.StorageSCUSend as SendToPacs hands on each spooled path,
    /// and every database step takes the code's own logged error path.
    /// </summary>
    [Collection("Spooler")]
    public class PacsSpoolerTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PacsSpoolerTests()
        {
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        private static void Configure(string localAE, string scpAE, int port)
        {
            PacsConfig.dcmStoreConfig = JsonConvert.DeserializeObject<DicomStoreModel>(
                "{\"LoaclAET\":\"" + localAE + "\",\"LocalPort\":104,\"ScpAET\":\"" + scpAE + "\",\"ScpName\":\"PACS\",\"ScpAddress\":\"127.0.0.1\",\"ScpPort\":" + port + "}");
        }

        private static void StorageScuSend(string file)
        {
            typeof(PacsConfig).Assembly.GetType("Dorvetec.Trinethra.Spooler.SCU").GetMethod("StorageSCUSend").Invoke(null, new object[] { file });
        }

        private string CreateDicomFile(string name)
        {
            string dump = Path.Combine(work, name + ".txt");
            string file = Path.Combine(work, "visit", name + ".dcm");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(dump, "(0008,0016) UI =SecondaryCaptureImageStorage\n(0008,0018) UI [1.2.826.0.1.3680043.9.7.1." + Environment.TickCount + "]\n"
                + "(0010,0010) PN [DOE^JANE]\n(0010,0020) LO [MRN42]\n(0020,000d) UI [1.2.826.0.1.3680043.9.7.2]\n(0020,000e) UI [1.2.826.0.1.3680043.9.7.3]\n");
            using (var process = Process.Start(new ProcessStartInfo("dump2dcm", "\"" + dump + "\" \"" + file + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            return file;
        }

        [Fact]
        public void EchoThenStoreReachesStorescpAndTheStatusUpdateLogsTheDatabaseError()
        {
            string file = CreateDicomFile("image1");
            string received = Path.Combine(work, "received");
            Directory.CreateDirectory(received);
            using (var log = new LogCapture())
            using (var peer = new DcmtkPeer("storescp", "-aet PACS -od \"" + received + "\""))
            {
                Configure("TRINETHRA", "PACS", peer.Port);
                Assert.True(PacsConfig.IsPacsConfigured());
                Assert.True(PacsConfig.ToEchoVerifyForSCU());

                StorageScuSend(file);
                Assert.True(log.WaitFor("DICOM: Error deleting images"), log.Text);
                Assert.Contains("error updating dicom status type for file uploaded", log.Text);
                Assert.Contains("DICOM: image1.dcm Successfully send to PACS..", log.Text);
                Assert.Single(Directory.GetFiles(received));
                Assert.True(File.Exists(file));
            }
        }

        [Fact]
        public void UnreachableOrRefusingPacsAndInvalidDetailsSendNothing()
        {
            string file = CreateDicomFile("image2");
            using (var log = new LogCapture())
            {
                Configure("TRINETHRA", "PACS", DcmtkPeer.FreePort());
                Assert.False(PacsConfig.ToEchoVerifyForSCU());
                StorageScuSend(file);
                Assert.True(log.WaitFor("----------"), log.Text);
                Assert.DoesNotContain("image2.dcm Successfully send", log.Text);

                Configure("T", "PACS", DcmtkPeer.FreePort());
                Assert.False(PacsConfig.ToEchoVerifyForSCU());
                StorageScuSend(file);
                Assert.Contains("DICOM: invalid PACS details", log.Text);
            }
        }

        [Fact]
        public void SendToPacsWithoutADatabaseLogsTheSettingsErrorAndSendsNothing()
        {
            using (var log = new LogCapture())
            {
                new PacsInteractor().SendToPacs();
                Assert.Contains("Error while getting Dicom store settings from db", log.Text);
                Assert.False(PacsConfig.IsPacsConfigured());
                Assert.DoesNotContain("Echo Successfull..", log.Text);
            }
        }
    }
}
