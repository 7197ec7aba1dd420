/*
 * Each test gets a random temp folder, made in the constructor and deleted in Dispose, in which
 * CreateDicomFile turns a text dump into a DICOM file with DCMTK's dump2dcm. DcmtkPeer runs DCMTK
 * peers such as storescp on a port, and LogCapture gathers the log text the assertions search. The
 * first three tests drive PacsConfig and SCU directly in this process, against the static store
 * settings Configure sets. The last test prepares a SQLite database through QueueVisitImage in its
 * own domain and runs the whole spooler service under mono-service against it and a stub DHP
 * server. It then reads the queue back with ReadQueue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Spooler;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;
using Stubs.TeleServer;
using Trinethra.Tests.PingService;
using Trinethra.Tests.Repositories;
using Xunit;
using Data = Dorvetec.Trinethra.Data;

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
        /// <summary>
        /// A random name keeps each test's files apart from every other run.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PacsSpoolerTests()
        {
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        /// <summary>
        /// The settings are built from JSON with the property names as the model spells them, local
        /// port 104 and the SCP on the local machine at the given port. They are stored in
        /// PacsConfig's static dcmStoreConfig for the PacsConfig and SCU calls that follow.
        /// </summary>
        private static void Configure(string localAE, string scpAE, int port)
        {
            PacsConfig.dcmStoreConfig = JsonConvert.DeserializeObject<DicomStoreModel>(
                "{\"LoaclAET\":\"" + localAE + "\",\"LocalPort\":104,\"ScpAET\":\"" + scpAE + "\",\"ScpName\":\"PACS\",\"ScpAddress\":\"127.0.0.1\",\"ScpPort\":" + port + "}");
        }

        /// <summary>
        /// SCU is looked up by full name in the spooler's assembly and StorageSCUSend is invoked as
        /// a static method with the path as its single argument; an exception inside it surfaces
        /// wrapped in TargetInvocationException.
        /// </summary>
        private static void StorageScuSend(string file)
        {
            typeof(PacsConfig).Assembly.GetType("Dorvetec.Trinethra.Spooler.SCU").GetMethod("StorageSCUSend").Invoke(null, new object[] { file });
        }

        private string CreateDicomFile(string name)
        {
            string dump = Path.Combine(work, name + ".txt");
            string file = Path.Combine(work, "visit", name + ".dcm");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The instance UID ends in Environment.TickCount at the time of the call; the other
            // UIDs and the patient fields are the same in every file.
            File.WriteAllText(dump, "(0008,0016) UI =SecondaryCaptureImageStorage\n(0008,0018) UI [1.2.826.0.1.3680043.9.7.1." + Environment.TickCount + "]\n"
                + "(0010,0010) PN [DOE^JANE]\n(0010,0020) LO [MRN42]\n(0020,000d) UI [1.2.826.0.1.3680043.9.7.2]\n(0020,000e) UI [1.2.826.0.1.3680043.9.7.3]\n");
            // The method waits for dump2dcm to exit before returning the path, so the file is
            // complete before a test sends it.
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

                // Traced: echo succeeds and the store reaches storescp, with one file received and
                // success logged; the status update and the deletion then take their database
                // error paths, so the source file is still there.
                StorageScuSend(file);
                // Waiting for the deletion error, the last step expected, ensures the other
                // messages are already logged; log.Text is the failure message, so a failure shows
                // what was logged.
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
                // A free port has no listener, so echo fails and the send is expected to end at
                // its dashed separator line without a success message.
                Configure("TRINETHRA", "PACS", DcmtkPeer.FreePort());
                Assert.False(PacsConfig.ToEchoVerifyForSCU());
                StorageScuSend(file);
                Assert.True(log.WaitFor("----------"), log.Text);
                Assert.DoesNotContain("image2.dcm Successfully send", log.Text);

                // The same send with the one-letter local AE title "T" is expected to be refused
                // as invalid PACS details.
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
                // With no database reachable, SendToPacs is expected to log the settings error,
                // leave PacsConfig unconfigured and log no successful echo.
                new PacsInteractor().SendToPacs();
                Assert.Contains("Error while getting Dicom store settings from db", log.Text);
                Assert.False(PacsConfig.IsPacsConfigured());
                Assert.DoesNotContain("Echo Successfull..", log.Text);
            }
        }

        /// <summary>
        /// What the program does before the spooler runs: migrates its database, saves the PACS and DHP settings,
        /// registers a patient with a visit and queues the visit's DICOM file for both, then a second visit whose file is
        /// queued as DicomHelper queues an auto-upload (data: PACS port|file|DHP address|second file). DicomHelper itself
        /// takes the program's ImageDetails, whose thumbnail is a WPF type Mono cannot load, so its row is written here
        /// as it writes it; the result is the first visit's folder and the second visit's case.
        /// </summary>
        private static void QueueVisitImage()
        {
            // The domain's "data" slot is set by TestDatabase.Run from its data argument.
            string[] data = ((string)AppDomain.CurrentDomain.GetData("data")).Split('|');
            RepositoryTests.Start();
            var settings = Resolver.Resolve<ISettingsRepository>();
            settings.UpdateSettings(new Data.DicomStoreModel { LoaclAET = "TRINETHRA", ScpAET = "PACS", ScpAddress = "127.0.0.1", ScpPort = int.Parse(data[0]) }, "dicomstoresettings");
            settings.UpdateSettings(new Data.DhpConfigurationModel { EnableDHP = true, Address = data[2], UserName = "drrao", Password = "s3cret" }, "dhpsettings");
            var patient = RepositoryTests.Register("MRN42", "Jane");
            int visit = RepositoryTests.NewVisit(patient);
            var details = new Data.SpoolerImageDetails { MRN = "MRN42", PatientID = patient.PatientID.ToString(), FullName = "Jane Rao", VisitLocation = patient.LatestVisitPath, FhTeleVisitDate = "1700000000", ImageType = "Retina", Laterality = "OD" };
            // The first row's FhTeleVisitDate is the same string as the case folder the test
            // prepares on the stub DHP server, which ties this visit to that case's diagnosis and
            // report.
            Repository.DataContext.Spooler.Add(new Dorvetec.Trinethra.Persistance.Entities.Spooler { VisitID = visit, DICOM_Status = 1, EHR_Status = 7, DorvetecCare_Status = 1, DCMFile_Path = data[1], Details = JsonConvert.SerializeObject(details) });
            // Captured before the second NewVisit, which gives the patient a new LatestVisitPath.
            string visitPath = patient.LatestVisitPath;
            int second = RepositoryTests.NewVisit(patient);
            // The auto row's FhTeleVisitDate is the second visit's time in Unix seconds, converted
            // from local time through DateTimeOffset; the test finds this case's folder on the
            // stub server by that string.
            var auto = new Data.SpoolerImageDetails { MRN = patient.MRN, PatientID = patient.PatientID.ToString(), FullName = patient.FullName, VisitDateTime = patient.LatestVisit.ToString("yyyyMMddHHmmss"), DCMFilePath = data[3],
                VisitLocation = patient.LatestVisitPath, ImageType = "Retina", Laterality = "OS", FhTeleVisitDate = ((DateTimeOffset)patient.LatestVisit).ToUnixTimeSeconds().ToString() };
            Repository.DataContext.Spooler.Add(new Dorvetec.Trinethra.Persistance.Entities.Spooler { VisitID = second, DICOM_Status = 1, EHR_Status = 7, DorvetecCare_Status = 1, DCMFile_Path = data[3], Details = JsonConvert.SerializeObject(auto) });
            Repository.DataContext.SaveChanges();
            RepositoryTests.Result(visitPath + "|" + auto.FhTeleVisitDate);
        }

        private static void ReadQueue()
        {
            RepositoryTests.Start();
            var rows = Repository.DataContext.Spooler.OrderBy(s => s.SpoolerID).ToList();
            // Each row becomes its DICOM status, its other status and its visit's report name,
            // with rows in SpoolerID order joined by ";"; Single throws if a row's visit is
            // missing.
            RepositoryTests.Result(string.Join(";", rows.Select(row => row.DICOM_Status + "," + row.DorvetecCare_Status + "," + Repository.DataContext.PatientVisits.Single(v => v.VisitID == row.VisitID).ReportName)));
        }

        [SQLiteFact]
        public void TheServiceSendsTheQueueToPacsAndTheVisitToTheDhpServerAndFetchesItsReport()
        {
            string file = CreateDicomFile("image3");
            string autoFile = CreateDicomFile("image4");
            byte[] image = File.ReadAllBytes(file);
            byte[] autoImage = File.ReadAllBytes(autoFile);
            string received = Directory.CreateDirectory(Path.Combine(work, "received")).FullName;
            // The case folder is named by the first row's FhTeleVisitDate, and the stub server is
            // rooted at its parent "cases" folder.
            string dhpCase = Directory.CreateDirectory(Path.Combine(work, "cases", "1700000000")).FullName;
            // The DHP server's operator has put the account's custom fields, and the case's diagnosis and report.
            File.WriteAllText(Path.Combine(work, "cases", "custom-fields.json"), "{\"customFields\":[{\"id\":\"cf0\",\"fieldName\":\"MRN\"}]}");
            File.WriteAllText(Path.Combine(dhpCase, "diagnosis.json"), "{\"findingsRight\":\"Stage 1\",\"doctorName\":\"Dr Rao\"}");
            File.WriteAllText(Path.Combine(dhpCase, "report.pdf"), "%PDF-1.4 report of case 1700000000");
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string log = Path.Combine(folder, "Logs", "SpoolerService.log");
            string lockFile = Path.Combine(work, "spooler.lock");
            // FreePort picks a port for the stub DHP server before that server starts.
            int dhpPort = DcmtkPeer.FreePort();
            File.Delete(log);
            string text = "";
            string[] queued;
            using (var peer = new DcmtkPeer("storescp", "-aet PACS -od \"" + received + "\""))
            using (new TeleServer(dhpPort, "drrao", "s3cret", Path.GetDirectoryName(dhpCase)))
            {
                // The database is prepared in its own domain before the service starts; the
                // returned pair is the first visit's folder and the second visit's case name.
                queued = TestDatabase.Run("spooler-service", QueueVisitImage, data: peer.Port + "|" + file + "|http://127.0.0.1:" + dhpPort + "|" + autoFile).Split('|');
                // Mono's file-backed registry (a folder of the test's own): HKLM\SOFTWARE\AlriVan\Trinethra ConnectionString names the database.
                string key = Directory.CreateDirectory(Path.Combine(work, "registry", "LocalMachine", "software", "alrivan", "trinethra")).FullName;
                // The value points the service at the database file that QueueVisitImage filled,
                // in TestDatabase's folder for "spooler-service".
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"ConnectionString\" type=\"string\">Data Source="
                    + Path.Combine(TestDatabase.Folder("spooler-service"), "trinethra.db") + ";Foreign Keys=True</value></values>");
                var start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + folder + " SpoolerService_VantagePlusDigital.exe") { UseShellExecute = false, WorkingDirectory = folder };
                // MONO_REGISTRY_PATH makes the service read this folder as its registry, so the
                // connection string above is the one it finds.
                start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(work, "registry");
                using (Process.Start(start)) { }
                try
                {
                    // Polls up to 300 times at 300 ms, about 90 seconds, until the service logs
                    // deleting the auto-uploaded file, which the test treats as the end of its
                    // work on the queue.
                    for (int i = 0; i < 300 && !text.Contains("Deleted dhp uploaded file " + autoFile); i++)
                    {
                        Thread.Sleep(300);
                        text = File.Exists(log) ? PingServiceTests.ReadShared(log) : "";
                    }
                }
                finally
                {
                    // The service is killed in finally, so it stops even when the wait or the log
                    // read throws.
                    Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill();
                }
            }
            Assert.Contains("spooler service started", text);
            Assert.Contains("Deleted dhp uploaded file " + file, text);
            // Both queued files are expected to reach storescp.
            Assert.Equal(2, Directory.GetFiles(received).Length);
            // The stub server keeps the visit JSON it received; the MRN appears both as manualMrn
            // and as a custom field carrying the id cf0 that custom-fields.json gives the field
            // name MRN.
            Assert.Contains("\"manualMrn\":\"MRN42\"", File.ReadAllText(Path.Combine(dhpCase, "visit.json")));
            Assert.Contains("{\"fieldName\":\"MRN\",\"fieldValue\":\"MRN42\",\"customFieldId\":\"cf0\"", File.ReadAllText(Path.Combine(dhpCase, "visit.json")));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(dhpCase, "image3.dcm")));
            Assert.True(File.Exists(Path.Combine(dhpCase, "complete")));
            // The fetched report is stored in a Report folder under the first visit's folder,
            // named after its case.
            Assert.Equal("%PDF-1.4 report of case 1700000000", File.ReadAllText(Path.Combine(queued[0], "Report", "1700000000.pdf")));
            // The auto-uploaded visit is a case of its own, named by its visit's time.
            string autoCase = Path.Combine(work, "cases", queued[1]);
            Assert.Contains("\"caseOfflineId\":\"" + queued[1] + "\"", File.ReadAllText(Path.Combine(autoCase, "visit.json")));
            Assert.Equal(autoImage, File.ReadAllBytes(Path.Combine(autoCase, "image4.dcm")));
            Assert.True(File.Exists(Path.Combine(autoCase, "complete")));
            // Traced: the first row reads DICOM status 2, other status 9 and a visit ReportName
            // set to that Report folder; the second reads 2 and 2 with an empty ReportName.
            Assert.Equal("2,9," + Path.Combine(queued[0], "Report") + ";2,2,", TestDatabase.Run("spooler-service", ReadQueue, fresh: false));
        }
    }
}
