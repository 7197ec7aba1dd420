/*
 * Tests the DHP sync code. LoadDataSync must stop early when the server gives no answer to the
 * ping. getValueByFieldName must map a lowercase field name to text taken from PatientDetails or
 * VisitNotes.
 */
using System;
using Dorvetec.Trinethra.DhpConnect;
using Dorvetec.Trinethra.Dicm.Persistance.Data;
using Xunit;

namespace Trinethra.Tests.DhpConnect
{
    /// <summary>
    /// Places these tests in the Spooler collection, so they run one after another with the other
    /// tests in it.
    /// </summary>
    [Collection("Spooler")]
    public class DhpDataSyncTests
    {
        [Fact]
        public void LoadDataSyncStopsWhenTheServerDoesNotAnswerThePing()
        {
            // The captured log must hold the ping error and neither the loaded line nor the
            // load-error line, which shows that loading never began.
            using (var log = new LogCapture())
            {
                DhpDataSync.LoadDataSync();
                Assert.Contains("FENRADEX-Tele: Error in ping request", log.Text);
                Assert.DoesNotContain("DHP config data loaded", log.Text);
                Assert.DoesNotContain("Error loding FENRADEX-Tele config data", log.Text);
            }
        }

        [Fact]
        public void CaseFieldsComeFromThePatientAndTheVisitNotes()
        {
            var patient = new PatientDetails
            {
                MRN = "MRN42", FirstName = "Jane", LastName = new string('x', 60), BirthWeight = 1450, CurrentWeight = null,
                DateOfBirth = new DateTime(2024, 3, 9), AddressLine1 = "1 Main St", AddressLine2 = null, GuardianName = "John",
            };
            var notes = new VisitNotes { RightFindings = "Stage 1", LeftFindings = "Normal" };

            Assert.Equal("MRN42", DhpDataSync.getValueByFieldName("mrn", patient, notes));
            // The full name is cut to 50 characters ending in "...".
            Assert.Equal(50, DhpDataSync.getValueByFieldName("patient name", patient, notes).Length);
            Assert.EndsWith("...", DhpDataSync.getValueByFieldName("patient name", patient, notes));
            Assert.Equal("1450 (g)", DhpDataSync.getValueByFieldName("birth weight", patient, notes));
            // A null weight still gets the unit suffix, which leaves a leading space.
            Assert.Equal(" (g)", DhpDataSync.getValueByFieldName("current weight", patient, notes));
            Assert.Equal("2024-03-09", DhpDataSync.getValueByFieldName("dob", patient, notes));
            Assert.Equal("1 Main St", DhpDataSync.getValueByFieldName("address", patient, notes));
            Assert.Equal("John", DhpDataSync.getValueByFieldName("parent name", patient, notes));
            Assert.Equal("Stage 1", DhpDataSync.getValueByFieldName("findings right", patient, notes));
            // A known field with no source gives an empty string, and an unknown field gives null.
            Assert.Equal(string.Empty, DhpDataSync.getValueByFieldName("symptoms", patient, notes));
            Assert.Null(DhpDataSync.getValueByFieldName("eye colour", patient, notes));
        }
    }
}
