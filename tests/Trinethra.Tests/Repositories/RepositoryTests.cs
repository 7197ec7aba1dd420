/*
 * Integration tests that drive the repositories against a SQLite database through
 * TestDatabase.Run, one named run per test. Every job calls Start first, builds its data through
 * the resolved repositories, and writes one comma-joined string through Result. The test then
 * compares that string with an expected value. The helpers Register and NewVisit create the
 * patients and visits that the later tests build on.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dorvetec.Trinethra.AdditionalFeatures;
using Dorvetec.Trinethra.Data;
using AddMigrations = Dorvetec.Trinethra.Persistance.Migrations.AddMigrations;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Util;
using Xunit;

namespace Trinethra.Tests.Repositories
{
    /// <summary>
    /// The repositories as the program joins them at start: migrate, set the context, register the repositories.
    /// </summary>
    public class RepositoryTests
    {
        /// <summary>
        /// Every job calls this before anything else, because Repository.DataContext and each
        /// Resolver.Resolve call are used only after migration, context setup and registration have
        /// run, in that order.
        /// </summary>
        internal static void Start()
        {
            AddMigrations.ApplyDatabaseMigrations("");
            Repository.SetContext();
            Repository.RegisterRepos();
        }

        /// <summary>
        /// Convert.ToString turns a null value into an empty string, so a missing result still
        /// arrives as a string. The value is stored under the "result" key of the current
        /// AppDomain's data.
        /// </summary>
        internal static void Result(object value)
        {
            AppDomain.CurrentDomain.SetData("result", Convert.ToString(value));
        }

        /// <summary>
        /// Only the MRN and first name vary; the last name is always "Rao", so a patient registered
        /// as "Lata" is shown as "Lata Rao" in the timer test. Active is left at its default. The
        /// tests expect Add to return null when the MRN already exists.
        /// </summary>
        internal static PatientDetails Register(string mrn, string firstName)
        {
            var patient = new PatientDetails { MRN = mrn, FirstName = firstName, LastName = "Rao", Gender = "F", Age = 40 };
            return Resolver.Resolve<IPatientRepository>().Add(patient);
        }

        /// <summary>
        /// Sets a fresh visit time and visit path on the patient before adding the visit. The
        /// returned visit ID is used by later calls, and the tests expect it to be positive.
        /// </summary>
        internal static int NewVisit(PatientDetails patient)
        {
            patient.LatestVisit = DateTime.Now;
            patient.LatestVisitPath = ImageUtil.CreateVisitPath();
            return Resolver.Resolve<IPatientRepository>().AddVisit(patient);
        }

        [SQLiteFact]
        public void DatabaseIsCreatedOnAnEmptyFileAndMigratedAgain()
        {
            // The job is typed as a CrossAppDomainDelegate so the same job can be passed to Run
            // twice.
            CrossAppDomainDelegate job = () =>
            {
                Start();
                var history = Repository.DataContext.Database.SqlQuery<string>("SELECT MigrationId FROM __MigrationHistory").ToList();
                // The expected "16 202601140625448_RGBSettings 10" reads as 16 history rows, the
                // last applied migration ID, and 10 StatusType rows.
                Result(history.Count + " " + history.Last() + " " + Repository.DataContext.StatusType.Count());
            };
            Assert.Equal("16 202601140625448_RGBSettings 10", TestDatabase.Run("migrate", job));
            // The run with fresh: false must give the same string, so a second migration pass adds
            // no history rows and no status rows.
            Assert.Equal("16 202601140625448_RGBSettings 10", TestDatabase.Run("migrate", job, fresh: false));
        }

        [SQLiteFact]
        public void RegisteredPatientsAreFoundBySearchPageByPage()
        {
            string result = TestDatabase.Run("patients", () =>
            {
                Start();
                // Eleven "Asha" patients plus "OTHER" make 12 rows. Both duplicate adds below must
                // not add a row, which is why CountAllPatients is expected to be 12.
                for (int i = 0; i < 11; i++)
                {
                    Register("MRN" + i, "Asha" + i);
                }
                Register("OTHER", "Ravi");
                var repo = Resolver.Resolve<IPatientRepository>();
                var duplicate = Register("MRN3", "Again");
                // Setting Active = true does not get past the duplicate MRN check; the job expects
                // null here too.
                var liveDuplicate = repo.Add(new PatientDetails { MRN = "MRN4", FirstName = "Live", Active = true });
                // The expected 2 for the count of 11 Asha matches fits pages of ten: 11 rows give
                // pages of 10 and 1, and page 2 holds 1 row. In the same way, 12 patients give a
                // list count of 2. "MRN3" must still find the first "Asha3", not "Again".
                Result(string.Join(",", repo.GetSearchPatientListCount("Asha"), repo.GetPatientsByKey("Asha", 2, 10).Count,
                    repo.GetPatientsByKey("MRN3", 1, 10).Single().FirstName, repo.GetPatientListCount(), repo.CountAllPatients(),
                    duplicate == null, repo.GetPatientDetailsForVisitID(999) == null, liveDuplicate == null,
                    repo.GetPatientExistId(new PatientDetails { MRN = "MRN5", Active = true }) > 0));
            });
            Assert.Equal("2,1,Asha3,2,12,True,True,True,True", result);
        }

        [SQLiteFact]
        public void VisitsAreAddedAndListedInTheHistory()
        {
            string result = TestDatabase.Run("visits", () =>
            {
                Start();
                var patient = Register("V1", "Meera");
                int first = NewVisit(patient);
                int second = NewVisit(patient);
                var visits = Resolver.Resolve<IVisitRepository>().GetVisits(patient.PatientID);
                // Looking up the second visit ID must return the patient whose LatestVisitId is
                // that same visit.
                var latest = Resolver.Resolve<IPatientRepository>().GetPatientDetailsForVisitID(second);
                // A 51-character accession number is passed to AddWorklistDetails, and the job
                // still expects the next NewVisit call to return a positive ID.
                patient.AccessionNumber = new string('7', 51);
                Resolver.Resolve<IPatientRepository>().AddWorklistDetails(patient);
                Result(string.Join(",", visits.Count, visits.Select(v => v.VisitID).Contains(first), latest.MRN, latest.LatestVisitId == second,
                    NewVisit(patient) > 0));
            });
            Assert.Equal("2,True,V1,True,True", result);
        }

        [SQLiteFact]
        public void ActiveTimerStartedLongerAgoThanItsLimitStopsOnItsNextTick()
        {
            string result = TestDatabase.Run("activetimer", () =>
            {
                Start();
                var patient = Register("T1", "Lata");
                int visit = NewVisit(patient);
                var timer = ActiveTimer.GetInstance;
                timer.StartTimer(patient.PatientID, visit, "Lata Rao", "T1");
                // Reflection moves the private start time 65 minutes into the past, so the running
                // timer is past its limit on its next tick without the test having to wait.
                typeof(ActiveTimer).GetField("timerStartTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(timer, DateTime.Now.AddMinutes(-65));
                // Polls for at most 50 × 100 ms, about 5 seconds, until the label turns "XX:XX".
                // The extra 300 ms after the loop gives the stop time to set the state and
                // visibility.
                for (int i = 0; i < 50 && timer.TimerLabelVal != "XX:XX"; i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(300);
                Result(string.Join(",", timer.ActiveTimerState, timer.TimerLabelVal, timer.TimerVisibility, timer.CheckForActiveTimerStatusForVisit(visit)));
            });
            Assert.Equal("STOPPED,XX:XX,False,2", result);
        }

        [SQLiteFact]
        public void AVisitIsSavedWithRefractionSymptomsAndSystemicIllnessAndReadBackWithThem()
        {
            string result = TestDatabase.Run("visithistory", () =>
            {
                Start();
                var patient = Register("H1", "Kavya");
                var history = new PatientVisitDetails { VisitID = NewVisit(patient), Symptoms = new SymptomsModel { Complaint = "Blurred vision", PainLeftYears = "2" }, SystemicIllness = new SystemicIllnessModel { BpSys = 130, BpDya = 85, DiabetesDuration = "5" }, OcularHistory = new OcularHistoryModel() };
                history.OcularHistory.RefractionReadings.OD.S = -1.25;
                history.OcularHistory.RefractionReadings.OS.A = 90;
                // The readings are serialised into RefractionReadingsJson here. Read back, OD.S
                // must be -1.25 and OS.A must be 90.
                history.OcularHistory.RefractionReadingsJson = Conversions.Jsonify(history.OcularHistory.RefractionReadings);
                var visits = Resolver.Resolve<IVisitRepository>();
                // AddPatientHistory returning 0 is what counts as saved.
                bool saved = visits.AddPatientHistory(patient.PatientID, history) == 0;
                var read = visits.GetVisitInfo(history.VisitID, patient.PatientID);
                // PainLeftStatus and DiabetesStatus are never set. They are expected to read back
                // True, after only PainLeftYears "2" and DiabetesDuration "5" were given.
                Result(string.Join(",", saved, read.OcularHistory.RefractionReadings.OD.S, read.OcularHistory.RefractionReadings.OS.A, read.Symptoms.Complaint,
                    read.Symptoms.PainLeftStatus, read.SystemicIllness.BpSys, read.SystemicIllness.BpDya, read.SystemicIllness.DiabetesStatus));
            });
            Assert.Equal("True,-1.25,90,Blurred vision,True,130,85,True", result);
        }

        [SQLiteFact]
        public void SettingsAreSavedAndReadBackForEachKey()
        {
            string result = TestDatabase.Run("settings", () =>
            {
                Start();
                var settings = Resolver.Resolve<ISettingsRepository>();
                // Each model is stored under its own key string, passed exactly as written,
                // including the mixed-case "PrintSettings" and "ImageSettings".
                settings.UpdateSettings(new AdvancedSettingsModel { Glare = 0.4, ProductCode = "NEOHD" }, "advanced");
                settings.UpdateSettings(new DhpConfigurationModel { EnableDHP = true, Address = "http://127.0.0.1:8080" }, "dhpsettings");
                // The empty models are only checked for a non-null read-back.
                settings.UpdateSettings(new DicomStoreModel { }, "dicomstoresettings");
                settings.UpdateSettings(new EmailSettings { PatientMailSubject = "Report", Provider = "Gmail" }, "email");
                settings.UpdateSettings(new PrintSettings { RedValue = 40, Brightness = 55 }, "PrintSettings");
                settings.UpdateSettings(new ImagerSettings { }, "ImageSettings");
                // Print settings written through ISettingsRepository are read back through
                // IReportRepository as well, so RedValue 40 must come back on both paths.
                Result(string.Join(",", settings.GetAdvancedSettings().Glare, settings.GetDhpSettings().Address, settings.GetDicomStoreSettings() != null,
                    settings.GetEmailSettings().PatientMailSubject + settings.GetEmailSettings().Provider, settings.GetPrintSettings().Brightness, settings.GetImagingSettings() != null,
                    Resolver.Resolve<IReportRepository>().GetPrintSettings().RedValue));
            });
            Assert.Equal("0.4,http://127.0.0.1:8080,True,ReportGmail,55,True,40", result);
        }

        [SQLiteFact]
        public void ReportContentCarriesTheSavedHeaderFooterAndName()
        {
            string result = TestDatabase.Run("report", () =>
            {
                Start();
                var patient = Register("R1", "Uma");
                int visit = NewVisit(patient);
                // The expected output maps HeaderTextCenter to HeaderLogo and FooterLeftText to
                // FooterText in the report content. Content.Mrn comes from the patient ("R1"), not
                // from the template.
                var template = new ReportTemplate { HeaderTextLeft = "Clinic", HeaderTextCenter = "logo.png", FooterLeftText = "foot.png", CustomReportName = "MRN", PageType = "Landscape", IsHeaderLeft = true };
                Resolver.Resolve<ISettingsRepository>().UpdateSettings(template, "reportsetting");
                var content = Resolver.Resolve<IReportRepository>().GetReportContentData(patient.PatientID, visit);
                var saved = Resolver.Resolve<ISettingsRepository>().GetSavedReportTemplates();
                Result(string.Join(",", content.HeaderText, content.HeaderLogo, content.FooterText, content.CustomReportName, content.Mrn, saved.PageType, saved.IsHeaderLeft));
            });
            Assert.Equal("Clinic,logo.png,foot.png,MRN,R1,Landscape,True", result);
        }

        [SQLiteFact]
        public void ADeviceIsRecordedOnceWhateverItsNumberCarries()
        {
            string result = TestDatabase.Run("device", () =>
            {
                Start();
                var images = Resolver.Resolve<IImageRepository>();
                // The same number, with its trailing NUL characters, is added twice with different
                // DmrVersion values. Both calls must return the same ID and leave exactly one
                // Device row.
                int first = images.AddOrUpdateDeviceDetails(new DeviceModel { DeviceNumber = "SN100\0\0", DmrVersion = "1" });
                int again = images.AddOrUpdateDeviceDetails(new DeviceModel { DeviceNumber = "SN100\0\0", DmrVersion = "2" });
                Result(string.Join(",", first > 0, first == again, Repository.DataContext.Device.Count()));
            });
            Assert.Equal("True,True,1", result);
        }

        [SQLiteFact]
        public void AnEditLeavesItsAuditTrail()
        {
            string result = TestDatabase.Run("audit", () =>
            {
                Start();
                var patient = Register("E1", "Nila");
                NewVisit(patient);
                patient.FirstName = "Neela";
                patient.City = "Pune";
                Resolver.Resolve<IPatientRepository>().Update(patient);
                var trails = Resolver.Resolve<ISettingsRepository>().GetSavedAuditTrail();
                // Single throws unless the update left exactly one trail row for each changed
                // column.
                var trail = trails.Single(t => t.ColumnName == "FirstName");
                var city = trails.Single(t => t.ColumnName == "City");
                // City had no earlier value, so its OldValue shows as an empty field in the
                // expected string. The first name is logged under PersonalDetails, while the city
                // is logged under ContactDetails.
                Result(trail.TableName + "," + trail.OldValue + "," + trail.NewValue + "," + city.TableName + "," + city.OldValue + "," + city.NewValue);
            });
            Assert.Equal("PersonalDetails,Nila,Neela,ContactDetails,,Pune", result);
        }

        [SQLiteFact]
        public void SpoolerRowsAreListedByTheirOpenStatus()
        {
            string result = TestDatabase.Run("spooler", () =>
            {
                Start();
                var details = Newtonsoft.Json.JsonConvert.SerializeObject(new SpoolerImageDetails { MRN = "S1" });
                // Three rows are added: one with DICOM status 1, one with Dorvetec care status 2,
                // and one with neither status and no Details. Each list query below must return
                // exactly one row.
                Repository.DataContext.Spooler.Add(new Dorvetec.Trinethra.Persistance.Entities.Spooler { DICOM_Status = 1, EHR_Status = 7, DorvetecCare_Status = 7, Details = details });
                Repository.DataContext.Spooler.Add(new Dorvetec.Trinethra.Persistance.Entities.Spooler { DICOM_Status = 7, EHR_Status = 7, DorvetecCare_Status = 2, Details = details });
                Repository.DataContext.Spooler.Add(new Dorvetec.Trinethra.Persistance.Entities.Spooler { DICOM_Status = 5, EHR_Status = 7, DorvetecCare_Status = 5 });
                Repository.DataContext.SaveChanges();
                var status = Resolver.Resolve<IStatusRepository>();
                var dicom = status.GetDicomSpoolerDetails().Single();
                var dhp = status.GetDhpSpoolerDetails().Single();
                // The Details JSON comes back as an object with MRN "S1". The DHP row, added
                // second, must have the larger SpoolerID.
                Result(string.Join(",", (int)dicom.DICOM_Status, dicom.Details.MRN, (int)dhp.DorvetecCare_Status, dhp.SpoolerID > dicom.SpoolerID));
            });
            Assert.Equal("1,S1,2,True", result);
        }
    }
}
