using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using MWLMPPS;
using Pellucid.Dicom;
using Pellucid.Dicom.Network;
using PellucidDorvetecInterface;
using Xunit;

namespace Trinethra.Tests.MWLMPPS
{
    /// <summary>Worklist through the façade against dcmtk's wlmscpfs; MPPS against a small SCP on the replacement's
    /// listener. The node configuration (Dicom.xml beside MWLMPPS.dll) is shared, so the tests run in one class.</summary>
    public class WorklistMppsTests : IDisposable
    {
        /// <summary>
        /// Root of the worklist database handed to wlmscpfs with -dfp; each test instance gets its
        /// own random folder.
        /// </summary>
        private readonly string worklists = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<string> worklistErrors = new List<string>();

        public WorklistMppsTests()
        {
            // xUnit builds a new instance for each test, so the static delegate is pointed at this
            // instance's list every time and Dispose sets it back to null. The items argument is
            // ignored and only the error text is kept; the tests expect the list empty on success
            // and holding one entry when the peer is down.
            MWLANDMPPSSTATUS._objToLoadMWLItems = (MWLItemCollection items, ref string error) => worklistErrors.Add(error);
            // wlmscpfs serves each subfolder of the -dfp root as the database of the AE title of
            // that name, so WORKLIST must match the AETitle written by WriteNodes, and it needs a
            // file named lockfile in that folder.
            Directory.CreateDirectory(Path.Combine(worklists, "WORKLIST"));
            File.WriteAllText(Path.Combine(worklists, "WORKLIST", "lockfile"), string.Empty);
            // Both items are dated today because the worklist node is configured with StudyDate
            // "TODAY"; they differ by modality, OP against CT, which is what the first test
            // filters on.
            string today = DateTime.Now.ToString("yyyyMMdd");
            WriteWorklist("jane.wl", "ACC1001", "Doe^Jane", "PID1001", "F", "OP", today, "SPS1001", "Colour fundus");
            WriteWorklist("john.wl", "ACC2002", "Roe^John", "PID2002", "M", "CT", today, "SPS2002", "Head CT");
        }

        public void Dispose()
        {
            MWLANDMPPSSTATUS._objToLoadMWLItems = null;
            Directory.Delete(worklists, true);
        }

        [Fact]
        public void WorklistFetchReturnsTheScheduledItemOfTheConfiguredModality()
        {
            using (var peer = new DcmtkPeer("wlmscpfs", "-dfp " + worklists))
            {
                // The modality OP matches only the first worklist file, so one item is expected.
                WriteNodes(peer.Port, "OP", DcmtkPeer.FreePort());
                MWLItemCollection items = MWLANDMPPSSTATUS.ToSendMWLRequest(true, true, false, GenericClass.FetchDataFrom.MWL, GenericClass.FetchDataUsing.AFTNMWLM);
                Assert.Empty(worklistErrors);
                Assert.Single(items);
                MWLItem item = items[0];
                Assert.Equal("Doe^Jane", item.PatientIdentificationProp.PatientsName);
                Assert.Equal("PID1001", item.PatientIdentificationProp.PatientID);
                Assert.Equal("ACC1001", item.ImageServiceRequestProp.AccessionNumber);
                Assert.Equal("SPS1001", item.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepID);
                Assert.Equal("Colour fundus", item.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepDescription);
                Assert.Equal(DateTime.Today, item.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepStartDate);
                // The scheduled time 093000 written into the worklist file arrives as 09:30; only
                // the time of day is compared.
                Assert.Equal(new DateTime(1, 1, 1, 9, 30, 0).TimeOfDay, item.SchProcStepProp.schProcStepSeq.ScheduledProcedureStepStartTime.TimeOfDay);

                // Rewriting the configuration with MR, a modality neither file has, makes the same
                // query against the same peer return nothing.
                WriteNodes(peer.Port, "MR", DcmtkPeer.FreePort());
                Assert.Empty(MWLANDMPPSSTATUS.ToSendMWLRequest(true, true, false, GenericClass.FetchDataFrom.MWL, GenericClass.FetchDataUsing.AFTNMWLM));
            }
        }

        [Fact]
        public void MppsCreateThenCompletedSetArriveOnTheSameInstance()
        {
            var received = new List<DicomMessage>();
            int mppsPort = DcmtkPeer.FreePort();
            // Acts as the MPPS receiver: the handler records each request under a lock, since it
            // runs on the listener's side while the test reads the list afterwards, and answers
            // every request with success.
            var scp = new Pellucid.Dicom.Network.Scp.DicomListener("MPPS", mppsPort, new[] { new Pellucid.Dicom.Network.Scp.SupportedSop { SopClass = SopClass.ModalityPerformedProcedureStepSopClass } }, (a, pcid, request) =>
            {
                lock (received)
                {
                    received.Add(request);
                }
                var response = new DicomMessage();
                response.CommandField = request.CommandField == DicomCommandField.NCreateRequest ? DicomCommandField.NCreateResponse : DicomCommandField.NSetResponse;
                response.MessageIdBeingRespondedTo = request.MessageId;
                response.AffectedSopClassUid = SopClass.ModalityPerformedProcedureStepSopClass.Uid;
                // An N-CREATE names its new instance in AffectedSopInstanceUid, while an N-SET
                // names the instance it changes in RequestedSopInstanceUid; either way the
                // response echoes that UID as the affected instance.
                response.AffectedSopInstanceUid = request.CommandField == DicomCommandField.NCreateRequest ? request.AffectedSopInstanceUid : request.RequestedSopInstanceUid;
                response.Status = DicomStatus.Success;
                a.SendMessage(pcid, response);
            });
            using (var peer = new DcmtkPeer("wlmscpfs", "-dfp " + worklists))
            {
                // The listener has to be up before the configuration points MPPS at its port and
                // the N-CREATE is sent.
                scp.Start();
                WriteNodes(peer.Port, "OP", mppsPort);
                MWLItem item = MWLANDMPPSSTATUS.ToSendMWLRequest(true, true, false, GenericClass.FetchDataFrom.MWL, GenericClass.FetchDataUsing.AFTNMWLM)[0];

                var reports = new List<string>();
                MPPSScu mpps = NewMppsScu(reports);
                // This status text reaches the data set as IN PROGRESS and, after the change
                // below, as COMPLETED, as asserted further down.
                mpps.Status = "In Progress";
                string error = string.Empty;
                mpps.SendNCreate(item, ref error);
                mpps.Status = "Completed";
                mpps.SendNSet(item, ref error);

                // The report delegate receives successes as well as failures, as the operation
                // name followed by the outcome.
                Assert.Equal(new[] { "N-Create Success", "N-Set Success" }, reports);
                Assert.Equal(2, received.Count);
                DicomMessage create = received[0];
                DicomMessage set = received[1];
                Assert.Equal(DicomCommandField.NCreateRequest, create.CommandField);
                Assert.Equal(DicomCommandField.NSetRequest, set.CommandField);
                Assert.NotEqual(string.Empty, create.AffectedSopInstanceUid);
                // The N-SET is addressed to the same instance the N-CREATE created.
                Assert.Equal(create.AffectedSopInstanceUid, set.RequestedSopInstanceUid);
                Assert.Equal("IN PROGRESS", create.DataSet[DicomTags.PerformedProcedureStepStatus].ToString());
                Assert.Equal("COMPLETED", set.DataSet[DicomTags.PerformedProcedureStepStatus].ToString());
                Assert.Equal("PID1001", create.DataSet[DicomTags.PatientId].ToString());
                // The first item of the scheduled step sequence carries the accession number and
                // scheduled step ID taken from the worklist item.
                var steps = (DicomAttributeSQ)create.DataSet[DicomTags.ScheduledStepAttributesSequence];
                Assert.Equal("ACC1001", steps[0][DicomTags.AccessionNumber].ToString());
                Assert.Equal("SPS1001", steps[0][DicomTags.ScheduledProcedureStepId].ToString());
                scp.Stop();
            }
        }

        [Fact]
        public void APeerThatIsDownGivesTheErrorToTheCaller()
        {
            // FreePort supplies ports with no peer started on them, so both connections are
            // refused.
            WriteNodes(DcmtkPeer.FreePort(), "OP", DcmtkPeer.FreePort());
            // The query still returns an empty collection, and the refusal reaches the caller as
            // exactly one message through the error delegate.
            Assert.Empty(MWLANDMPPSSTATUS.ToSendMWLRequest(true, true, false, GenericClass.FetchDataFrom.MWL, GenericClass.FetchDataUsing.AFTNMWLM));
            Assert.Single(worklistErrors);
            Assert.Contains("refused", worklistErrors[0]);

            var reports = new List<string>();
            MPPSScu mpps = NewMppsScu(reports);
            mpps.Status = "In Progress";
            // A bare item with only the scheduled modality set is enough for SendNCreate to
            // attempt the connection; the refusal comes back as a single report prefixed with the
            // operation name.
            var item = new MWLItem();
            var step = new ScheduledProcedureStep();
            step.schProcStepSeq.Modality = "OP";
            item.SchProcStepProp = step;
            string mppsError = string.Empty;
            mpps.SendNCreate(item, ref mppsError);
            Assert.Single(reports);
            Assert.Contains("refused", reports[0]);
            Assert.StartsWith("N-Create ", reports[0]);
        }

        private static MPPSScu NewMppsScu(List<string> reports)
        {
            string readError = string.Empty;
            // Reads the MPPS node from the configuration last written by WriteNodes and copies it
            // into the struct form the SCU takes.
            MPPSNode node = new DicomConfigWrapper().ReadMPPSNodeConfigValues(string.Empty, ref readError);
            MPPSNode.MPPSStruct nodeStruct = new MPPSNode.MPPSStruct();
            node.ModuleReadWriteMPPSStruct(ref nodeStruct, GenericClass.DicomModuleReadWrite.Read);
            var mpps = new MPPSScu();
            mpps.MPPSNodeStruct = nodeStruct;
            mpps.ImplicitVrLittleEndian = true;
            // Collects every report as the operation name, a space and the message.
            mpps._delMPPSErrorMessage = (string name, ref string message) => reports.Add(name + " " + message);
            return mpps;
        }

        /// <summary>Points the configured worklist and MPPS nodes at 127.0.0.1 ports, through the code's own writers.</summary>
        private static void WriteNodes(int worklistPort, string modality, int mppsPort)
        {
            var wrapper = new DicomConfigWrapper();
            var worklistNode = new DicomNode();
            // WORKLIST is the called AE title and has to match the database folder under the
            // wlmscpfs root.
            var worklistAddress = new DicomNode.DicomNodeStruct { AliasName = "Worklist", AETitle = "WORKLIST", CallingAETitle = "TRINETHRA", HostAddress = "127.0.0.1", PortNumber = worklistPort };
            worklistNode.ModuleReadWriteDicomNodeStruct(ref worklistAddress, GenericClass.DicomModuleReadWrite.Write);
            var worklist = new MWLNode();
            // StudyDate "TODAY" is why the worklist files carry the current date; ModalityType is
            // the filter the first test varies.
            var worklistStruct = new MWLNode.MWLNodeStruct { dicomNode = worklistNode, StationName = "TRINETHRA", ModalityType = modality, StudyDate = "TODAY", TimerInterval = 60 };
            worklist.ModuleWriteReadMWLNodeStruct(ref worklistStruct, GenericClass.DicomModuleReadWrite.Write);
            // Each node goes into its struct form with Write and is then saved through the
            // wrapper; a false return fails the test at once instead of leaving the previous
            // test's ports in the configuration.
            Assert.True(wrapper.WriteMWLNodeValueToConfig(worklist));

            var mppsNode = new DicomNode();
            var mppsAddress = new DicomNode.DicomNodeStruct { AliasName = "MPPS", AETitle = "MPPS", CallingAETitle = "TRINETHRA", HostAddress = "127.0.0.1", PortNumber = mppsPort };
            mppsNode.ModuleReadWriteDicomNodeStruct(ref mppsAddress, GenericClass.DicomModuleReadWrite.Write);
            var mpps = new MPPSNode();
            var mppsStruct = new MPPSNode.MPPSStruct { node = mppsNode, InProgPatietReg = true, CompleteMessage = true, DiscontinuedMessage = true };
            mpps.ModuleReadWriteMPPSStruct(ref mppsStruct, GenericClass.DicomModuleReadWrite.Write);
            Assert.True(wrapper.WriteMPPSValueToConfig(mpps));
        }

        private void WriteWorklist(string file, string accession, string name, string id, string sex, string modality, string date, string step, string description)
        {
            // The worklist is first written as dcmdump-style text beside the WORKLIST folder, so
            // wlmscpfs sees only the binary file dump2dcm makes from it.
            string dump = Path.Combine(worklists, file + ".txt");
            // One scheduled step sequence holds a single item of eight elements: modality, station
            // AE title, start date and time, description, step ID, station name and status
            // SCHEDULED. The study UID suffix and the requested procedure ID (RP plus that suffix)
            // reuse the patient ID minus its first three characters, so PID1001 gives 1001 and
            // RP1001.
            File.WriteAllText(dump, string.Join("\n",
                "(0008,0005) CS [ISO_IR 100]",
                "(0008,0050) SH [" + accession + "]",
                "(0010,0010) PN [" + name + "]",
                "(0010,0020) LO [" + id + "]",
                "(0010,0030) DA [19700101]",
                "(0010,0040) CS [" + sex + "]",
                "(0020,000d) UI [1.2.826.0.1.3680043.2.1125." + id.Substring(3) + "]",
                "(0032,1060) LO [" + description + "]",
                "(0040,1001) SH [RP" + id.Substring(3) + "]",
                "(0040,0100) SQ (Sequence with undefined length #=1)",
                "(fffe,e000) na (Item with undefined length #=8)",
                "(0008,0060) CS [" + modality + "]",
                "(0040,0001) AE [TRINETHRA]",
                "(0040,0002) DA [" + date + "]",
                "(0040,0003) TM [093000]",
                "(0040,0007) LO [" + description + "]",
                "(0040,0009) SH [" + step + "]",
                "(0040,0010) SH [TRINETHRA]",
                "(0040,0020) CS [SCHEDULED]",
                "(fffe,e00d) na (ItemDelimitationItem)",
                "(fffe,e0dd) na (SequenceDelimitationItem)") + "\n");
            // dump2dcm converts the text into the .wl file inside WORKLIST; a non-zero exit code
            // fails the constructor and so the test.
            using (Process process = Process.Start(new ProcessStartInfo("dump2dcm", "\"" + dump + "\" \"" + Path.Combine(worklists, "WORKLIST", file) + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
