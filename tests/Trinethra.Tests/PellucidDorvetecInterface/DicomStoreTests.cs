/*
 * Checks DICOM file writing, sending and receiving against dcmtk command-line tools:
 * CreateImageFile builds files that dcmdump reads back, StorageScu sends folders of them to
 * storescp, PellucidSCP receives what storescu sends, and DicomServerBase answers findscu and
 * movescu from a study list built by Register. Every test works in its own random folder under the
 * temp path, created in the constructor and deleted in Dispose. The query/retrieve tests also rely
 * on two XML files beside the assemblies: QueryStudies.xml, deleted before studies are registered,
 * and DicomServerSettings.xml, which maps the move destination AE title to an address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod.Sequences;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Scu;
using Pellucid.Query_Retrieve;
using Pellucid.SCP;
using PellucidDorvetecDicomApi;
using PellucidDorvetecInterface;
using Xunit;

namespace Trinethra.Tests.PellucidDorvetecInterface
{
    /// <summary>
    /// DICOM files, C-STORE and the storage and query/retrieve SCPs. The 019 methods end in a MessageBox, so these
    /// tests drive the layer below them as those methods do: the file writer as DicomCreation fills it, StorageScu as
    /// SCU.StorageSCUSend starts it, PellucidSCP as SCP.StartSCP and DicomServerBase as QueryRetrieveSCP.QueryRetrieveStart.
    /// </summary>
    public class DicomStoreTests : IDisposable
    {
        /// <summary>
        /// The SOP class UID of 8-bit ophthalmic photography, used both as the SOP class and as the
        /// media storage SOP class; dcmdump prints it by name.
        /// </summary>
        private const string OphthalmicPhotography8Bit = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DicomStoreTests()
        {
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        [Fact]
        public void FileMadeFromAnImagePassesDcmdumpWithTheAttributesGiven()
        {
            // A one-item contrast agent code; dcmdump shows its three elements nested in the
            // (0018,0012) sequence, indented by four spaces.
            var agent = new EnhancedContrastBolusSequenceIod();
            agent.DicomSequenceItem[DicomTags.CodeValue].SetStringValue("FL");
            agent.DicomSequenceItem[DicomTags.CodingSchemeDesignator].SetStringValue("99TRINETHRA");
            agent.DicomSequenceItem[DicomTags.CodeMeaning].SetStringValue("Fluorescein");
            string file = CreateImageFile(work, "PID7", "DOE JOHN", "1.2.3.4", "1.2.3.4.1", 0, agent);
            // +L makes dcmdump print long values in full.
            string dump = Run("dcmdump", "+L \"" + file + "\"");
            Assert.Contains("(0010,0020) LO [PID7]", dump);
            // The name is set as a first name only, so the person name has an empty family name
            // component: ^DOE JOHN.
            Assert.Contains("(0010,0010) PN [^DOE JOHN]", dump);
            // PatientsAge "45" is written as the age string 045Y, three digits and a unit.
            Assert.Contains("(0010,1010) AS [045Y]", dump);
            Assert.Contains("(0020,000d) UI [1.2.3.4]", dump);
            Assert.Contains("(0020,000e) UI [1.2.3.4.1]", dump);
            Assert.Contains("(0008,0016) UI =OphthalmicPhotography8BitImageStorage", dump);
            Assert.Contains("(0002,0010) UI =LittleEndianExplicit", dump);
            Assert.Contains("(0008,0005) CS [ISO_IR 100]", dump);
            Assert.Contains("(0028,0010) US 6", dump);
            Assert.Contains("(0028,0011) US 8", dump);
            Assert.Contains("(0028,0004) CS [RGB]", dump);
            Assert.Contains("(0028,0100) US 8", dump);
            // The pixel data opens with the red pixel at (0,0) as ff 00 00, so pixels are stored
            // as RGB triplets starting at the top left.
            Assert.Contains("(7fe0,0010) OB ff\\00\\00\\", dump);
            Assert.Contains("(0018,0012) SQ", dump);
            Assert.Contains("    (0008,0100) SH [FL]", dump);
            Assert.Contains("    (0008,0102) SH [99TRINETHRA]", dump);
            Assert.Contains("    (0008,0104) LO [Fluorescein]", dump);
        }

        [Fact]
        public void StoreOfTwoFilesArrivesAtStorescpAndBothAreReportedSent()
        {
            string study = Path.Combine(work, "study");
            // Two instances of one series in one folder, named seriesUid.0.dcm and
            // seriesUid.1.dcm, so Send picks up both.
            CreateImageFile(study, "PID1", "ROE JANE", "1.2.3.5", "1.2.3.5.1", 0);
            CreateImageFile(study, "PID1", "ROE JANE", "1.2.3.5", "1.2.3.5.1", 1);
            string received = Path.Combine(work, "received");
            Directory.CreateDirectory(received);
            // storescp accepts the called AE title PACS and writes what it receives into the
            // received folder.
            using (var peer = new DcmtkPeer("storescp", "-aet PACS -od \"" + received + "\""))
            {
                StorageScu scu = Send(study, "PACS", peer.Port);
                Assert.Equal(DicomState.Success, scu.ResultStatus);
                Assert.True(string.IsNullOrEmpty(scu.FailureDescription));
                // One successful sub-operation for each file sent.
                Assert.Equal(2, scu.SuccessSubOperations);
                Assert.All(scu.StorageInstanceList, i => Assert.Equal(DicomState.Success, i.SendStatus.Status));
                // storescp writes its files while this test runs on, so the folder is polled until
                // both are present.
                Assert.Equal(2, WaitForFiles(received, 2).Length);
            }
        }

        [Fact]
        public void StoreFailsWhenThePeerRefusesTheSopClassOrIsDown()
        {
            string study = Path.Combine(work, "study");
            CreateImageFile(study, "PID2", "POE JIM", "1.2.3.6", "1.2.3.6.1", 0);
            string worklists = Path.Combine(work, "worklists");
            Directory.CreateDirectory(Path.Combine(worklists, "WORKLIST"));
            // wlmscpfs is a worklist server, not a storage one, so the send of an image fails with
            // a failure description and a failed instance.
            using (var peer = new DcmtkPeer("wlmscpfs", "-dfp \"" + worklists + "\""))
            {
                StorageScu refused = Send(study, "WORKLIST", peer.Port);
                Assert.Equal(DicomState.Failure, refused.ResultStatus);
                Assert.False(string.IsNullOrEmpty(refused.FailureDescription));
                Assert.Equal(DicomState.Failure, refused.StorageInstanceList[0].SendStatus.Status);
            }
            // With no peer on the port the association is never made and no sub-operation
            // succeeds.
            StorageScu down = Send(study, "PACS", DcmtkPeer.FreePort());
            Assert.Equal(DicomState.Failure, down.ResultStatus);
            Assert.False(string.IsNullOrEmpty(down.FailureDescription));
            Assert.Equal(0, down.SuccessSubOperations);
        }

        [Fact]
        public void StorageScpWritesWhatStorescuSends()
        {
            string study = Path.Combine(work, "study");
            string first = CreateImageFile(study, "PID3", "DOE JANE", "1.2.3.7", "1.2.3.7.1", 0);
            string second = CreateImageFile(study, "PID3", "DOE JANE", "1.2.3.7", "1.2.3.7.1", 1);
            string storage = Path.Combine(work, "storage");
            Directory.CreateDirectory(storage);
            int port = DcmtkPeer.FreePort();
            var scp = new PellucidSCP { EndOfStudy = true, StorageDirectory = storage };
            string error = string.Empty;
            // The AE titles TRINETHRA and PACS match the storescu call below, which calls
            // TRINETHRA as PACS; any start failure comes back through error, which must stay
            // empty.
            scp.StartStoreSCP("TRINETHRA", "PACS", "127.0.0.1", port, ref error);
            try
            {
                Assert.Equal(string.Empty, error);
                // -aet is storescu's own AE title and -aec the called one; both files go in one
                // call.
                Run("storescu", "-aet PACS -aec TRINETHRA 127.0.0.1 " + port + " \"" + first + "\" \"" + second + "\"");
                string[] stored = WaitForFiles(storage, 2);
                // storescu sends no file names, so the stored names come from the data: each is
                // the SOP instance UID plus .dcm, which CreateImageFile set to seriesUid.index.
                // The names are sorted because Directory.GetFiles gives no fixed order.
                Assert.Equal(new[] { "1.2.3.7.1.0.dcm", "1.2.3.7.1.1.dcm" }, stored.Select(Path.GetFileName).OrderBy(f => f));
                Assert.Contains("(0010,0020) LO [PID3]", Run("dcmdump", "\"" + stored[0] + "\""));
            }
            finally
            {
                // Stops the listener on that port even when an assertion failed, so the port is
                // freed for later tests.
                scp.StopStoreSCP(port.ToString());
            }
        }

        [Fact]
        public void QueryRetrieveScpFindsTheCreatedStudyAndMovesEverySeries()
        {
            string studyUid = "1.2.3.8";
            string seriesOne = Path.Combine(work, "one");
            string seriesTwo = Path.Combine(work, "two");
            // Three instances of one study across two series: two in series .1 and one in series
            // .2, each series in its own folder.
            CreateImageFile(seriesOne, "PID4", "QR PATIENT", studyUid, studyUid + ".1", 0);
            CreateImageFile(seriesOne, "PID4", "QR PATIENT", studyUid, studyUid + ".1", 1);
            CreateImageFile(seriesTwo, "PID4", "QR PATIENT", studyUid, studyUid + ".2", 0);
            // Deleting the study list first leaves it holding only the series registered below,
            // not entries from earlier tests.
            File.Delete(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "QueryStudies.xml"));
            // Register returns the path of the study list file, which is handed to QRScpExtension
            // once the listener is started.
            string studyList = Register(studyUid, studyUid + ".1", seriesOne);
            Register(studyUid, studyUid + ".2", seriesTwo);
            string received = Path.Combine(work, "received");
            Directory.CreateDirectory(received);
            int port = DcmtkPeer.FreePort();
            using (var destination = new DcmtkPeer("storescp", "-aet STORESCP -od \"" + received + "\""))
            {
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(QRScpExtension).Assembly.Location), "DicomServerSettings.xml"),
                    "<DicomServerSettings><DicomNode><CallingAetitle>STORESCP</CallingAetitle><IpAddress>127.0.0.1</IpAddress><PortNo>" + destination.Port + "</PortNo></DicomNode></DicomServerSettings>");
                DicomServerBase.StartListening("QRSCP", port);
                QRScpExtension.QRStudiesXmlFilePath = studyList;
                try
                {
                    Assert.True(DicomServerBase._started);
                    // A study-level C-FIND on the patient ID; the keys given without a value are
                    // return keys the SCP fills from the study list.
                    string found = Run("findscu", "-v -S -aet FINDSCU -aec QRSCP -k QueryRetrieveLevel=STUDY -k PatientID=PID4 -k StudyInstanceUID -k PatientName -k StudyDate 127.0.0.1 " + port);
                    Assert.Contains("(0020,000d) UI [" + studyUid + "]", found);
                    // The study date is today because Register records sStudyDate as
                    // DateTime.Today.
                    Assert.Contains("(0008,0020) DA [" + DateTime.Today.ToString("yyyyMMdd") + "]", found);
                    Assert.Contains("(0010,0010) PN [QR PATIENT]", found);
                    // A patient ID with no registered study gives no response line holding a study
                    // UID.
                    Assert.Empty(Run("findscu", "-v -S -aet FINDSCU -aec QRSCP -k QueryRetrieveLevel=STUDY -k PatientID=NOBODY -k StudyInstanceUID 127.0.0.1 " + port).Split('\n').Where(l => l.Contains("(0020,000d) UI [1")));

                    // -aem names the move destination, which the SCP resolves through
                    // DicomServerSettings.xml.
                    string moved = Run("movescu", "-v -S -aet MOVESCU -aec QRSCP -aem STORESCP -k QueryRetrieveLevel=STUDY -k StudyInstanceUID=" + studyUid + " 127.0.0.1 " + port);
                    Assert.Contains("Final Move Response (Success)", moved);
                    // A study-level move sends every instance of both series: 2 + 1 = 3 files.
                    Assert.Equal(3, WaitForFiles(received, 3).Length);

                    // NOWHERE is not in the settings file, so the SCP ends the move with
                    // UnableToProcess.
                    string unknown = Run("movescu", "-v -S -aet MOVESCU -aec QRSCP -aem NOWHERE -k QueryRetrieveLevel=STUDY -k StudyInstanceUID=" + studyUid + " 127.0.0.1 " + port);
                    Assert.Contains("Final Move Response (Failed: UnableToProcess)", unknown);
                }
                finally
                {
                    // Stops the listener on the port even when an assertion failed.
                    DicomServerBase.StopListening(port);
                }
            }
        }

        [Fact]
        public void QueryRetrieveScpMatchesDicomWildcardsAndDicomBirthDates()
        {
            string series = Path.Combine(work, "one");
            CreateImageFile(series, "PID4", "QR PATIENT", "1.2.3.9", "1.2.3.9.1", 0);
            File.Delete(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "QueryStudies.xml"));
            // The birth date is registered in DICOM DA form, 19800517, instead of Register's
            // default 1980-05-17, and is returned in that form.
            string studyList = Register("1.2.3.9", "1.2.3.9.1", series, "19800517");
            int port = DcmtkPeer.FreePort();
            DicomServerBase.StartListening("QRSCP", port);
            QRScpExtension.QRStudiesXmlFilePath = studyList;
            try
            {
                // QR*TIENT uses the DICOM wildcard * for any run of characters and so matches QR
                // PATIENT.
                string found = Run("findscu", "-v -S -aet FINDSCU -aec QRSCP -k QueryRetrieveLevel=STUDY -k PatientName=QR*TIENT -k StudyInstanceUID -k PatientBirthDate 127.0.0.1 " + port);
                Assert.Contains("(0020,000d) UI [1.2.3.9]", found);
                Assert.Contains("(0010,0030) DA [19800517]", found);
            }
            finally
            {
                DicomServerBase.StopListening(port);
            }
        }

        /// <summary>Writes one image file as DicomCreation does: the modules it fills, then the pixel data of the image.</summary>
        private static string CreateImageFile(string folder, string patientId, string name, string studyUid, string seriesUid, int index, EnhancedContrastBolusSequenceIod contrastBolusAgent = null)
        {
            Directory.CreateDirectory(folder);
            string image = Path.Combine(folder, "image" + index + ".png");
            using (var bitmap = new Bitmap(8, 6))
            {
                // A gradient over every pixel, with (0,0) set to pure red so the first pixel data
                // bytes are known: ff 00 00.
                for (int x = 0; x < 8; x++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        bitmap.SetPixel(x, y, x == 0 && y == 0 ? Color.Red : Color.FromArgb(x * 30, y * 40, 90));
                    }
                }
                // Bitmap.Save with no format writes PNG here; the file is reopened below with
                // useIcm true before its pixels are handed to the writer.
                bitmap.Save(image);
            }
            // Files are named seriesUid.index.dcm and the SOP instance UID is seriesUid.index, so
            // file name and UID agree.
            string path = Path.Combine(folder, seriesUid + "." + index + ".dcm");
            var writer = new Ucls_PellucidSelveviaDicomFileApi();
            // The writer opens a new file for this path first; the modules below fill it and
            // SaveDicomFile writes it to the same path.
            writer.CreateDicomFile(path);
            var patient = new PatientModuleInfo { PatientID = patientId, PatientSex = "M", PatientDOB = new DateTime(1980, 5, 17) };
            // Only FirstName is set, which is why dumps show the name with an empty family name.
            patient.PatientName.FirstName = name;
            var study = new GeneralStudyModuleInfo { StudyInstaneUid = studyUid, StudyId = "1", StudyDate = DateTime.Today, StudyTime = DateTime.Now };
            var patientStudy = new PatientStudyModuleInfo { PatientsAge = "45" };
            var series = new GeneralSeriesModuleInfo { Modality = "OP", SeriesInstanceUid = seriesUid, SeriesNumber = 1 };
            var general = new GeneralImageModuleInfo { InstanceNumber = index + 1, ContentDate = DateTime.Now, ContentTime = DateTime.Now };
            var photo = new OphthalmicPhotographyImageModuleInfo { InstanceNumber = (index + 1).ToString(), SamplesPerPixel = 3, PhotometricInterpretation = "RGB" };
            var sop = new SOPCommonModuleInfo { SopClassUid = OphthalmicPhotography8Bit, SopInstanceUid = seriesUid + "." + index, SpecificCharacterSet = "ISO_IR 100" };
            // The media storage UIDs repeat the SOP class and instance so the file meta header
            // agrees with the data set.
            var media = new MediaStorageStructure { MediaStorageSopClassUid = OphthalmicPhotography8Bit, MediaStorageSopInstanceUid = sop.SopInstanceUid };
            // Each module write returns whether it succeeded; asserting every call stops at the
            // first module that fails.
            Assert.True(writer.ModuleRWPatientInfoModule(ref patient, DicomModuleReadWrite.Write));
            Assert.True(writer.ModuleRWGeneralStudyModule(ref study, DicomModuleReadWrite.Write));
            Assert.True(writer.ModuleRWPatientStudyModule(ref patientStudy, DicomModuleReadWrite.Write));
            Assert.True(writer.ModuleRWriteGeneralSeriesModule(ref series, DicomModuleReadWrite.Write));
            Assert.True(writer.ModuleRWGeneralImageModule(ref general, DicomModuleReadWrite.Write));
            // With no agent given the sequence is null and the module is still written.
            var contrastBolus = new EnhancedContrastBolusModuleInfo { EnhancedContrastBolusSequence = contrastBolusAgent };
            Assert.True(writer.ModuleRWEnhancedContrastBolusModule(ref contrastBolus, DicomModuleReadWrite.Write));
            using (var bitmap = new Bitmap(image, true))
            {
                // On failure the writer's error text becomes the assertion message.
                Assert.True(writer.SetPixelData(bitmap), writer.GetErrorType());
            }
            Assert.True(writer.ModuleRWOphthalmicPhotographyImageModuleInformation(ref photo, DicomModuleReadWrite.Write));
            Assert.True(writer.ModuleRWSOPCommonModuleInfo(ref sop, DicomModuleReadWrite.Write));
            Assert.True(writer.ModuleRWMediaStorage(ref media, DicomModuleReadWrite.Write));
            Assert.True(writer.SaveDicomFile(path), writer.GetErrorType());
            return path;
        }

        /// <summary>Registers a series in the study list file, as DicomCreation does after writing its files.</summary>
        private static string Register(string studyUid, string seriesUid, string location, string birthDate = "1980-05-17")
        {
            var tags = new DicomCreation.DicomTags
            {
                sPatientId = "PID4", sPatientName = "QR PATIENT", sPatientGender = "M", sPatientDoB = birthDate,
                sStudyDate = DateTime.Today, sStudyId = "1", sModality = "OP", sStudyDescription = "Fundus"
            };
            // The study list writer is a non-public static method, so it is reached by reflection
            // with the tags, series UID, study UID and series folder.
            typeof(DicomCreation).GetMethod("SavePatientDetailsInfromation", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { tags, seriesUid, studyUid, location, 1 });
            // The returned path is the QueryStudies.xml beside the executable, the same file the
            // tests delete before registering.
            return Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "QueryStudies.xml");
        }

        /// <summary>Sends a study folder as SCU.StorageSCUSend does, and waits for its completion callback.</summary>
        private static StorageScu Send(string folder, string remoteAe, int port)
        {
            // TRINETHRA is the calling AE title; remoteAe and port select the peer on 127.0.0.1.
            var scu = new StorageScu("TRINETHRA", remoteAe, "127.0.0.1", port);
            // Every .dcm file directly in the folder, not in subfolders, becomes one storage
            // instance.
            scu.AddStorageInstanceList(Directory.GetFiles(folder, "*.dcm").Select(f => new StorageInstance(f)).ToList());
            var done = new ManualResetEvent(false);
            // BeginSend returns at once; the callback sets the event when the send completes, and
            // the 30 s wait fails the test if it never does. The returned StorageScu carries the
            // overall status and the result for each instance.
            scu.BeginSend(ar => done.Set(), scu);
            Assert.True(done.WaitOne(30000));
            return scu;
        }

        private static string[] WaitForFiles(string folder, int count)
        {
            // Polls every 100 ms for at most 100 rounds, about 10 s, until at least count files
            // exist.
            for (int i = 0; i < 100 && Directory.GetFiles(folder).Length < count; i++)
            {
                Thread.Sleep(100);
            }
            // A further 200 ms pass before listing; the array may hold fewer files than asked for,
            // which the caller's assertion on Length reports.
            Thread.Sleep(200);
            return Directory.GetFiles(folder);
        }

        private static string Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so a full pipe on either side cannot stall the tool; the text returned is the
                // output followed by the errors.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000), program + " did not finish");
                return output + error.Result;
            }
        }
    }
}
