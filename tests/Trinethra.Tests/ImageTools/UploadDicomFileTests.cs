/*
 * Writes one ophthalmic photography frame through IOD.CreateDicomFile into a temporary visit
 * folder, then runs dcmtk's dcmdump on the result and searches its text for tag lines. The
 * returned path and UIDs are compared with the dumped tags, so the tuple and the file contents
 * must agree. The visit folder is removed whether or not the assertions pass.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Dorvetec.Trinethra.DICM;
using Dorvetec.Trinethra.DICM.Data;
using Xunit;

namespace Trinethra.Tests.ImageTools
{
    public class UploadDicomFileTests
    {
        [Fact]
        public void UploadFrameIsWrittenAsOphthalmicPhotographyInTheVisitsDicomFolder()
        {
            // A new folder under the temp path for each run; the "N" format gives the GUID as 32
            // digits with no hyphens.
            string visit = Path.Combine(Path.GetTempPath(), "visit-" + Guid.NewGuid().ToString("N"));
            try
            {
                var when = new DateTime(2024, 3, 5, 10, 20, 30);
                // The 8 by 6 size is what the dump shows later as Columns (0028,0011) 8 and Rows
                // (0028,0010) 6.
                using (var image = new Bitmap(8, 6))
                {
                    image.SetPixel(1, 1, Color.FromArgb(200, 100, 50));
                    var result = IOD.CreateDicomFile(new Frame
                    {
                        VisitPath = visit, Data = image, Mrn = "MRN42", Name = "Asha", Gender = "F", Age = "034Y", BirthDate = "19900102",
                        StudyDate = when, StudyTime = when, SeriesDate = when, SeriesTime = when, AcquisitionDate = when, AcquisitionTime = when,
                        AcquisitionDateTime = when, InstanceCreationDate = when, InstanceCreationTime = when, Laterality = "L", SeriesNumber = "1",
                        InstanceNumber = 7, AcquisitionNumber = 7, Manufacturer = "Dorvetec", StudyInstanceUID = "1.2.3.4.5"
                    });

                    // Item1 is the written path, built from the visit folder, a Dicom subfolder
                    // and Item2, the SOP instance UID also dumped as (0008,0018); Item3 echoes the
                    // study UID given and Item4 is the series UID.
                    Assert.Equal(Path.Combine(visit, "Dicom", result.Item2 + ".dcm"), result.Item1);
                    Assert.Equal("1.2.3.4.5", result.Item3);
                    string dump = Dump(result.Item1);
                    // dcmdump prints a UID it knows by name after an equals sign rather than in
                    // brackets.
                    Assert.Contains("(0008,0016) UI =OphthalmicPhotography8BitImageStorage", dump);
                    Assert.Contains("(0008,0018) UI [" + result.Item2 + "]", dump);
                    Assert.Contains("(0010,0020) LO [MRN42]", dump);
                    Assert.Contains("(0010,0030) DA [19900102]", dump);
                    Assert.Contains("(0020,000d) UI [1.2.3.4.5]", dump);
                    Assert.Contains("(0020,000e) UI [" + result.Item4 + "]", dump);
                    Assert.Contains("(0020,0060) CS [L]", dump);
                    Assert.Contains("(0028,0010) US 6", dump);
                    Assert.Contains("(0028,0011) US 8", dump);
                }
            }
            finally
            {
                // Directory.Delete throws on a missing folder, as when CreateDicomFile fails
                // before writing, so the check keeps cleanup from replacing the first failure.
                if (Directory.Exists(visit))
                {
                    Directory.Delete(visit, true);
                }
            }
        }

        private static string Dump(string file)
        {
            using (var process = Process.Start(new ProcessStartInfo("dcmdump", "\"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Standard error is drained asynchronously while standard output is read, so
                // neither redirected pipe can fill and stall dcmdump; both texts come back
                // together.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000), "dcmdump did not finish");
                return output + error.Result;
            }
        }
    }
}
