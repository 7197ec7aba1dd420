using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Globalization;

namespace MWLMPPS
{
    #region Class

    /// <summary>
    /// Class contains the generic methods
    /// </summary>
    public static class GenericClass
    {
        #region Enums

        /// <summary>
        /// Fetch data using struct
        /// </summary>
        public enum FetchDataUsing
        {
            /// <summary>
            /// UGWLM and AFTNMWLM are aliases with the same values as GENERICSTRUCT (0) and
            /// FULLSTRUCT (1), so either name passes the same checks. SopInstanceUID continues from
            /// the last value and is 2.
            /// </summary>
            GENERICSTRUCT,
            FULLSTRUCT,
            UGWLM = GENERICSTRUCT,
            AFTNMWLM = FULLSTRUCT,
            SopInstanceUID
        }

        public enum NameofScu
        {
            /// <summary>
            /// ModalityWorklistScu and MPPS_NCreate alias MWLSCU (0) and MPPSSCU (1). Server
            /// follows the last alias and is 2.
            /// </summary>
            MWLSCU,
            MPPSSCU,
            ModalityWorklistScu = MWLSCU,
            MPPS_NCreate = MPPSSCU,
            Server
        }

        /// <summary>
        /// Fetch data from configuration
        /// </summary>
        public enum FetchDataFrom
        {
            /// <summary>
            /// Read data from database
            /// </summary>
            DATABASE,
            /// <summary>
            /// Read the Data from Scp Directly
            /// </summary>
            SCP,
            /// <summary>
            /// MWL has the same value as SCP; it is not a third source.
            /// </summary>
            MWL = SCP
        }

        public enum DicomModuleReadWrite
        {
            MODULE_READ,
            MODULE_WRITE,
            Read = MODULE_READ,
            Write = MODULE_WRITE
        }

        public enum DicomSettings
        {
            /// <summary>
            /// Enum for Dicom Server
            /// </summary>
            DICOMSERVER = 0,
            /// <summary>
            /// Enum for List of Storage Nodes
            /// </summary>
            STORAGENODES,
            /// <summary>
            /// Enum for List of Printers Nodes
            /// </summary>
            PRINTERNODES,
            /// <summary>
            /// Enum for MPPS Node
            /// </summary>
            MPPSNODE,
            /// <summary>
            /// Enum for MWL Node
            /// </summary>
            MWLNODE
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the Path of the Dicom.xml
        /// in the Application Directory
        /// </summary>
        /// <returns>Returns the File Info Path</returns>
        public static string XmlPath()
        {
            // The path is resolved from the assembly's own folder, not the working directory, so
            // the file must sit beside the DLL.
            string tempXMLFileLocation = Assembly.GetExecutingAssembly().Location;
            tempXMLFileLocation = Path.GetDirectoryName(tempXMLFileLocation);
            tempXMLFileLocation = Path.Combine(tempXMLFileLocation, "Dicom.xml");
            return tempXMLFileLocation;
        }
        /// <summary>
        /// This is a generic method and it takes the Path
        /// and performs the file existance checks. The given
        /// methods Loads the file in the XmlDocument memory and
        /// returns the same or else returns an empty document
        /// </summary>
        /// <param name="path">Contains the File Path of the xml.</param>
        /// <returns>Returns the XmlDocument Information</returns>
        public static System.Xml.XmlDocument CheckXMLFileDirectory(string path)
        {
            // A missing file yields an empty document with no DocumentElement rather than null. A
            // malformed file makes Load throw.
            System.Xml.XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
            {
                doc.Load(path);
            }
            return doc;
        }

        /// <summary>
        /// Convert from to DateTime to DICOM Range Query
        /// </summary>
        /// <param name="fromDate">The From Date</param>
        /// <param name="toDate">The To Date</param>
        /// <returns>Returns the Query Formatted String</returns>
        public static string GetDicomDateRangeQueryString(
            Nullable<DateTime> fromDate, Nullable<DateTime> toDate)
        {
            // Check if both dates are null
            if (!fromDate.HasValue && !toDate.HasValue)
                return "";

            // Check if same day
            if (fromDate == toDate)
                return fromDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

            // Check if just a from date was selected
            if (fromDate.HasValue && !toDate.HasValue)
                return fromDate.Value.ToString("yyyyMMdd-", CultureInfo.InvariantCulture);

            // Check if date range was specified
            if (fromDate.HasValue && toDate.HasValue)
                return fromDate.Value.ToString("yyyyMMdd-", CultureInfo.InvariantCulture)
                    + toDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

            // Only a to date was specified
            if (!fromDate.HasValue && toDate.HasValue)
                return toDate.Value.ToString("-yyyyMMdd", CultureInfo.InvariantCulture);
            // This line is not reached, because the four checks above cover every HasValue
            // combination. Equal dates give yyyyMMdd, from-only gives yyyyMMdd-, to-only gives
            // -yyyyMMdd, and two dates give yyyyMMdd-yyyyMMdd. Equality compares the full
            // DateTime, so two times on the same day still produce a range.
            return "";
        }

        /// <summary>
        /// Covert the String to Date Time 
        /// </summary>
        /// <param name="szDateRange">string value</param>
        /// <returns>Corressponding to Date Time</returns>
        public static DateTime ConvertDateTime(string szDateRange)
        {
            string[] dateFormats;
            DateTime dtDate;
            // The 00 formats accept DICOM dates whose unknown day or month is written as zeros.
            // The zeros are literal and the missing parts default to 1. Any other shape, such as a
            // range with a hyphen, throws FormatException.
            dateFormats = new string[] { "yyyyMMdd", "yyyyMM00", "yyyy0000" };
            dtDate = DateTime.ParseExact(szDateRange, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return dtDate;

        }

        /// <summary>
        /// Convert string to DateTime
        /// </summary>
        /// <param name="time">Time value in string</param>
        /// <returns>Returns the Date Time Info</returns>
        public static DateTime ConvertTime(string time)
        {
            System.DateTime dtDate;
            // The date part of the result is today. Only exactly six digits parse, so a four-digit
            // time such as 0930 throws FormatException.
            string[] dateFormats = new string[] { "HHmmss" };
            dtDate = System.DateTime.ParseExact(time, dateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            return dtDate;
        }
        #endregion
    }
    #endregion
}
