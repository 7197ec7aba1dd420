/*
 * Checks the utility layer against real files: image enhancement, age and unit conversions,
 * product-code lookups, page and image-type aliases, the error catalogue, visit-folder image
 * helpers, the patient timer and montage creation. Images.Write draws repeatable synthetic PNGs
 * that several tests use as input. X64Fact skips tests that load a native library on processes
 * that are not x86-64. Tests that change the process-wide current directory sit in a collection
 * that never runs in parallel. Each of their instances switches into its own temp folder and
 * switches back on Dispose, so the relative files that the timer and montage write land there.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Util.Util;
using Xunit;

namespace Trinethra.Tests.Util
{
    /// <summary>
    /// A Fact that sets Skip in its constructor when the process is not x86-64, so xUnit reports
    /// the test as skipped instead of failing when the native library can't load.
    /// </summary>
    public sealed class X64FactAttribute : FactAttribute
    {
        public X64FactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "needs the native OpenCvSharpExtern library, served for x86-64 only";
            }
        }
    }

    /// <summary>
    /// Tests that read or write the current folder run one after another.
    /// </summary>
    [CollectionDefinition("CurrentFolder", DisableParallelization = true)]
    public class CurrentFolderCollection
    {
    }

    /// <summary>
    /// Writes a 160x120 24-bit PNG whose pixels come from a Random seeded with the given seed, so
    /// one seed always gives the same picture and different seeds give different ones; creates the
    /// folder first and returns the full path.
    /// </summary>
    internal static class Images
    {
        public static string Write(string folder, string name, int seed)
        {
            Directory.CreateDirectory(folder);
            var random = new Random(seed);
            using (var bitmap = new Bitmap(160, 120, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        // Red follows x plus noise 0-39 (capped at 255), green follows twice y
                        // plus noise 0-59 wrapped mod 256, blue is 40-69; e.g. x 10, y 100 with
                        // noise 5, 10, 3 gives (15, 210, 43), so the image has gradients in both
                        // directions for enhancement to act on.
                        bitmap.SetPixel(x, y, Color.FromArgb(Math.Min(255, x + random.Next(40)), (y * 2 + random.Next(60)) % 256, 40 + random.Next(30)));
                    }
                }
                var path = Path.Combine(folder, name);
                // PNG is lossless, so reading the file back gives exactly the drawn pixels.
                bitmap.Save(path, ImageFormat.Png);
                return path;
            }
        }
    }

    public class UtilTests
    {
        [X64Fact]
        public void HdEnhancementChangesTheImageByLevelAndKeepsItsSize()
        {
            var folder = Path.Combine(Path.GetTempPath(), "trinethra-enhance-" + Guid.NewGuid().ToString("N"));
            var path = Images.Write(folder, "fundus.png", 1);
            byte[] input;
            using (var bitmap = new Bitmap(path))
            {
                // Raw pixel bytes of the input, kept so the enhanced output can be compared with
                // it.
                input = ImageUtil.BitmapToByteArray(bitmap, 0, 0);
            }

            var level1 = Enhance.Enhance_NEO_HD(path, 1);
            var level3 = Enhance.Enhance_NEO_HD(path, 3);

            Assert.NotNull(level1);
            // Three bytes per pixel: 160 * 120 * 3 = 57600, so enhancement keeps the size and
            // pixel layout.
            Assert.Equal(160 * 120 * 3, level1.Length);
            Assert.Equal(input.Length, level3.Length);
            // Both levels must change the picture and differ from each other, so the level is
            // really applied.
            Assert.False(level1.SequenceEqual(input));
            Assert.False(level1.SequenceEqual(level3));
            // A missing file yields null, not an exception.
            Assert.Null(Enhance.Enhance_NEO_HD(Path.Combine(folder, "missing.png"), 2));
        }

        [Fact]
        public void ConversionsOfAgesPointsAndWeights()
        {
            // Birth ten days ago adds 1 week 3 days to the gestational age: 30+5 gives 30w15d =
            // 32+1; 30+4 gives 32w0d, written "32" without "+0"; plain "30" gives 31+3.
            var dob = DateTime.Now.AddDays(-10);
            Assert.Equal("32+1", Conversions.PmaCalculation(dob, "30+5"));
            Assert.Equal("32", Conversions.PmaCalculation(dob, "30+4"));
            Assert.Equal("31+3", Conversions.PmaCalculation(dob, "30"));
            Assert.Equal(string.Empty, Conversions.PmaCalculation(null, "30+1"));

            // 78 weeks is exactly 1.5 years of 52 weeks and gives 2, while 77 gives 1, so the
            // boundary lies between them; null passes through as null.
            Assert.Equal(2, Conversions.ConvertWeeksToYears(78));
            Assert.Equal(1, Conversions.ConvertWeeksToYears(77));
            Assert.Null(Conversions.ConvertWeeksToYears(null));
            Assert.Equal(52, Conversions.ConvertYearsToWeeks(1));
            Assert.Equal(2500, Conversions.ConvertKgToGrams(2.5));

            var points = new[] { new Point(1, 2), new Point(30, 40) };
            var text = Conversions.PointArraytoStringConversion(points);
            // The text form must round-trip to equal points, in the same order.
            Assert.Equal(points, Conversions.StringToArrayPointConversion(text));
        }

        [Fact]
        public void ProductCodesNameEveryVariant()
        {
            Assert.Equal("3nethra neo HD FA", ProductCodes.GetNameForcode(ProductCodes.NEOHDFA));
            Assert.Equal("YES", ProductCodes.GetPupilDilated(ProductCodes.NEOHD));
            // Pupil dilation is "YES" only for the variants that need it and empty for the others.
            Assert.Equal(string.Empty, ProductCodes.GetPupilDilated(ProductCodes.CLASSICHD));
            Assert.Equal("Pellavel Pvt. Ltd.", ProductCodes.GetManufacturerName(ProductCodes.VPD));
            // An unrecognised code falls back to the default manufacturer name, while
            // GetNameForcode gives an empty string for it.
            Assert.Equal("Dorvetec Health Pvt. Ltd.", ProductCodes.GetManufacturerName("XYZ"));
            Assert.Contains(ProductCodes.CLASSIC45W, ProductCodes.GetClassicVariants());
            Assert.Equal(string.Empty, ProductCodes.GetNameForcode("XYZ"));
        }

        [Fact]
        public void ReportsTakeTheImagerImageTypesAndImagingFindsTheDetailsPage()
        {
            // The report keeps COLORFUNDUS and FLUORESCEIN images: the imager saves its stills as Internal and angiograms as FFA.
            Assert.Equal(ImageTypes.Internal, ImageTypes.COLORFUNDUS);
            Assert.Equal(ImageTypes.FFA, ImageTypes.FLUORESCEIN);
            // Imaging trims the page stack back to Pages.Patient; the details page is pushed as EMR or PatientDetailsPage.
            Assert.Equal(Pages.Patient, Pages.EMR);
            Assert.Equal(Pages.Patient, Pages.PatientDetailsPage);
            // PageViewModels maps the shared page key to the view model named "Details".
            Assert.Equal("Details", PageTurner.PageViewModels[Pages.Patient]);
        }

        [Fact]
        public void ErrorCatalogueFindsMessagesByLanguageWithEnglishFallback()
        {
            // Load switches the static catalogue to Spanish for every later call: code 111 has a
            // Spanish entry, code 100 falls back to English, and 9999 gets "Unknown Error", the
            // light secondary colour and no icon.
            ErrorCodes.Load("es");
            Assert.Equal("Dispositivo conectado", ErrorCodes.GetErrorMessage(111));
            Assert.Equal("Device is not connected", ErrorCodes.GetErrorMessage(100));
            Assert.Equal("ErrorTextColor", ErrorCodes.GetTextColor(100));
            Assert.Equal("LightSecondaryTextColor", ErrorCodes.GetTextColor(111));
            Assert.Equal("Unknown Error", ErrorCodes.GetErrorMessage(9999));
            Assert.Equal("LightSecondaryTextColor", ErrorCodes.GetTextColor(9999));
            Assert.Null(ErrorCodes.GetErrorIcon(9999));
        }

        [Fact]
        public void RepositoryImageHelpersMakeVisitFolderThumbnailPathAndJpeg()
        {
            // CreateVisitPath creates the folder itself; the thumbnail path inserts "_TN" before
            // the extension and keeps the extension's case.
            var visit = ImageUtil.CreateVisitPath();
            Assert.True(Directory.Exists(visit));
            var image = Path.Combine(visit, "abc.Jpeg");
            Assert.Equal(Path.Combine(visit, "abc_TN.Jpeg"), ImageUtil.GetThumbnailPath(image));

            using (var bitmap = new Bitmap(Images.Write(visit, "src.png", 2)))
            {
                // Saves through the JPEG encoder and the configured quality parameters, as the
                // repository does.
                bitmap.Save(image, ImageUtil.GetEncoder(ImageFormat.Jpeg), ImageUtil.GetJpgQuality());
            }
            // Image.FromFile keeps the file locked until disposed, so this block must close before
            // the folder is deleted.
            using (var saved = Image.FromFile(image))
            {
                Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
                Assert.Equal(160, saved.Width);
            }
            // Runs only if the asserts pass; a failing test leaves the visit folder behind.
            Directory.Delete(visit, true);
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temp folder; Dispose
    /// restores the directory but leaves the folder in place.
    /// </summary>
    [Collection("CurrentFolder")]
    public class CurrentFolderTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this holds the directory from
        /// before the switch.
        /// </summary>
        private readonly string previous = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "trinethra-cwd-" + Guid.NewGuid().ToString("N"));

        public CurrentFolderTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
        }

        [Fact]
        public void FfaTimerStartedLongerAgoThanItsLimitStopsOnItsNextTick()
        {
            string ended = null;
            // Both callbacks are static and shared by all timers, so each test sets its own before
            // starting one.
            FFAActivePatientTimer.TimeElapsedDisplayActivePatient = (mrn, visit, time) => { };
            FFAActivePatientTimer.TimerMaxDurationElapsed = (mrn, visit) => ended = mrn + " " + visit;
            var timer = new FFAActivePatientTimer("MRN8", "13") { TimeElapsed = (a, b) => { } };
            // A start time 65 minutes back puts the timer past its limit, so its first tick should
            // end it.
            timer.StartClickEve(DateTime.Now.AddMinutes(-65));
            // Polls for up to 5 seconds (50 x 100 ms) and stops as soon as the callback fires.
            for (int i = 0; i < 50 && ended == null; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("MRN8 13", ended);
            Assert.Equal(TimerState.STOPPED, timer.CurrentTimerstate);
            // Ending the timer removes its state file, named from the MRN and visit, from the
            // current folder.
            Assert.False(File.Exists(Path.Combine(folder, "FFATimerValues_MRN8_13.ini")));
        }

        [Fact]
        public void FfaTimerKeepsItsStateInItsFileAndResumesFromIt()
        {
            FFAActivePatientTimer.TimeElapsedDisplayActivePatient = (mrn, visit, time) => { };
            FFAActivePatientTimer.TimerMaxDurationElapsed = (mrn, visit) => { };
            var started = DateTime.Now.AddMinutes(-3);
            var first = new FFAActivePatientTimer("MRN7", "12") { TimeElapsed = (a, b) => { } };
            // Starting writes the timer's state to an ini file in the current folder;
            // GetPrivateProfileString here returns the whole file as a dictionary.
            first.StartClickEve(started);
            var file = Path.Combine(folder, "FFATimerValues_MRN7_12.ini");
            var values = FFAActivePatientTimer.GetPrivateProfileString(file);
            Assert.Equal("RUNNING", values["TimerState"]);
            Assert.Equal("MRN7", values["PatMRN"]);

            var resumed = new FFAActivePatientTimer("MRN7", "12") { TimeElapsed = (a, b) => { } };
            // A second timer for the same MRN and visit takes its start time from the file, not
            // from the time passed in; both are compared as text, which drops fractions of a
            // second.
            resumed.StartClickEve(DateTime.Now);
            Assert.Equal(started.ToString(), resumed.startTime.ToString());
            // Gives the timer time to tick before the elapsed duration is read; it must count from
            // the stored start, three minutes back.
            Thread.Sleep(300);
            Assert.True(resumed.TimerDurationElapsed.TotalMinutes >= 3);

            first.StopTimers();
            resumed.StopTimers();
            // The file is gone only after StopTimers has run on both instances.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void MontageStopsAtTheRefusedSdkLicence()
        {
            // Two distinct images, with an empty License folder in the current folder.
            var images = new[] { Images.Write(folder, "a.png", 3), Images.Write(folder, "b.png", 4) };
            Directory.CreateDirectory(Path.Combine(folder, "License"));
            using (var log = new LogCapture())
            {
                // The failure message comes back as the return value, and LogCapture collects the
                // logged initialisation error.
                Assert.Equal("Failed to initialize i2k Retina", MontageCreator.CreateMontage_list(images));
                Assert.Contains("Intialization error_code:license_error", log.Text);
            }
            // Stopping at initialisation leaves no results folder behind.
            Assert.False(Directory.Exists(Path.Combine(folder, "results")));
        }
    }
}
