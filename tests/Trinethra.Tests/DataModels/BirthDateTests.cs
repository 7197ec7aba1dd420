/*
 * Checks that DateOfBirth on two data models returns the value it was given when the thread's
 * formatting culture (month first) and UI culture (day first) disagree.
 */
using System;
using System.Globalization;
using System.Threading;
using Dorvetec.Trinethra.Data;
using Xunit;

namespace Trinethra.Tests.DataModels
{
    public class BirthDateTests
    {
        [Fact]
        public void BirthDateReadsBackAsSetWhenTheRegionalAndDisplayCulturesDiffer()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-GB");
                // Day and month are both at most 12, so formatting with one culture's order and
                // parsing with the other's would give a different date instead of an error.
                var born = new DateTime(1990, 3, 2);
                Assert.Equal(born, new PatientDetails { DateOfBirth = born }.DateOfBirth);
                Assert.Equal(born, new PatientVisitDataExportModel { DateOfBirth = born }.DateOfBirth);
            }
            finally
            {
                // Cultures belong to the thread, which the runner reuses, so they are restored
                // even when an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
