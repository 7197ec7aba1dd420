/*
 * Parses two command-line timestamps and passes them, with a third argument, to Fun_ConvertToDCM,
 * then waits for a key press.
 */
using System;
using System.Globalization;

namespace DicomExport
{
    class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                ConvertToDCM mobj = new ConvertToDCM();

                var format = "yyyyMMddHHmmss";
                DateTime FromDate;
                // Each argument must be exactly 14 digits in yyyyMMddHHmmss form, or ParseExact
                // throws.
                FromDate = DateTime.ParseExact(args[0], format, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                DateTime ToDate;
                ToDate = DateTime.ParseExact(args[1], format, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

                mobj.Fun_ConvertToDCM(FromDate, ToDate, args[2]);
                // The key wait happens only on success; the error path exits straight after
                // printing.
                Console.ReadKey();
            }
            catch (Exception ex)
            {
                // Having fewer than three arguments also lands here, as an index-out-of-range
                // exception.
                Console.WriteLine("Main :" + ex.Message);
            }
        }
    }
}
