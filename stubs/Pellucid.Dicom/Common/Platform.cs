// Replacement for Pellucid.Common.Dicom (ClearCanvas.Common API shape): logging, extension attributes and date helpers.
using System;
using System.Diagnostics;

namespace Pellucid.Common.Dicom
{
    public enum LogLevel
    {
        Debug,
        Info,
        Information = Info,
        Warn,
        Error,
        Fatal
    }

    public static class Platform
    {
        /// <summary>Writes a formatted line to the trace listeners.</summary>
        public static void Log(LogLevel level, string message, params object[] args)
        {
            // Writes only to System.Diagnostics.Trace, unlike ClearCanvas, which routes log calls
            // to log4net.
            string text = args == null || args.Length == 0 ? message : string.Format(message, args);
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, text));
        }
    }

    /// <summary>Marks a class as an extension of an extension point.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ExtensionOfAttribute : Attribute
    {
        public ExtensionOfAttribute(Type extensionPointClass)
        {
            ExtensionPointClass = extensionPointClass;
        }

        public Type ExtensionPointClass { get; }
    }

    public static class DateTimeHelper
    {
        /// <summary>The range a SQL Server Compact datetime holds.</summary>
        public static readonly DateTime MinSqlCeDataTime = new DateTime(1753, 1, 1);

        public static readonly DateTime MaxSqlCeDataTime = new DateTime(9999, 12, 31, 23, 59, 59);

        public static DateTime GetDateWithNoTime(DateTime value)
        {
            return value.Date;
        }
    }
}
