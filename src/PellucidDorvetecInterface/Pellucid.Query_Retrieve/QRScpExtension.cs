/*
 * Answers DICOM C-FIND and C-MOVE requests from a study list kept in an XML file. Each find or
 * move call reloads that file into a DataSet and filters its Studies and Series tables with
 * DataTable.Select expressions built from the request's attributes. Find matches become patient or
 * study query IODs, while move matches name directories whose .dcm files are pushed to the move
 * destination. Each move method first calls DicomServerName, which resolves the destination AE
 * title through DicomServerSettings.xml into static fields that ImageMovingMethod then reads, so
 * that state is shared by every request. Sends run asynchronously and report only to debug output.
 */
using Pellucid.Common.Dicom;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Iods;
using Pellucid.Dicom.Iod.Sequences;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Scp;
using Pellucid.Dicom.Network.Scp.QueryRetrieve;
using Pellucid.Dicom.Network.Scu;
using Pellucid.Query_Retrieve.Pellucid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Pellucid.Query_Retrieve
{
    /// <summary>
    /// Declares the class an extension of DicomScpExtensionPoint over IDicomServerContext.
    /// </summary>
    [ExtensionOf(typeof(DicomScpExtensionPoint<IDicomServerContext>))]
        public class QRScpExtension : ScpExtensionBase
        {
                   
            #region Public Properties
  
            /// <summary>
            /// When true, any parsed study date that differs from today's date, earlier or later,
            /// is replaced by today's date with the original time of day kept.
            /// </summary>
            public  static bool AlwaysUseTodaysDateForOlderStudyDates
            {
                get;
                set;
            }

            /// <summary>
            /// Path of the XML study list. CheckAndLoadStudyQuerySet rereads it on every find or
            /// move, so edits to the file show up on the next request.
            /// </summary>
            public static string QRStudiesXmlFilePath
            {
                get { return m_QRStudiesXmlFilePath; }
                set { m_QRStudiesXmlFilePath = value; }
            }
            /// <summary>
            /// Holds whatever status MessageScu last stored; UpdateControls shows it when it is not
            /// null.
            /// </summary>
            public static string _statusofCompleted;
            /// <summary>
            /// Destination AE, IP address and port written by DicomServerName and read by
            /// ImageMovingMethod; one move's send uses whatever the most recent DicomServerName
            /// call left here.
            /// </summary>
            public static string _remoteAe = string.Empty;
            public static string _ipAddress=string.Empty;
            public static string _portNo = string.Empty;
            #endregion Public Properties

            #region Private Members

            private static string m_QRStudiesXmlFilePath;
          
            public enum QRBackendEnum
            {
                XMLFile,
                RadLive3,
                CCImageServer,
                Attune
            }
            public delegate void UpdateControlsDelegate();
            #endregion Private Members

            #region Constructors

            public QRScpExtension()
                : base()
            {
            }

        #endregion Constructors

        #region Public Methods

            /// <summary>
            /// Only records the status string; nothing is shown until UpdateControls runs.
            /// </summary>
            public void MessageScu(  string CompletedStatus)
            {
                _statusofCompleted = CompletedStatus;
            }



            /// <summary>
            /// Advertises four SOP classes: patient-root and study-root Find, plus patient-root and
            /// study-root Move. No Get model is offered.
            /// </summary>
            public override IList<SupportedSop> GetSupportedSopClasses()
            {
                List<SopClass> sopClasses = new List<SopClass>() { SopClass.PatientRootQueryRetrieveInformationModelFind, SopClass.StudyRootQueryRetrieveInformationModelFind, SopClass.PatientRootQueryRetrieveInformationModelMove, SopClass.StudyRootQueryRetrieveInformationModelMove };
                return ScpHelper.GetSupportedSops(sopClasses);
            }
            #endregion Public Methods

            #region Query Retrieve Methods

            /// <summary>
            /// Checking the matching study
            /// </summary>
            /// <param name="requestDataSet"></param>
            /// <returns></returns>

            public static IList<Pellucid_StudyQueryIod> CheckStudyQueryStatusTag(DicomAttributeCollection requestDataSet)
            {
                // Every call loads a fresh DataSet from disk; a missing file or a read failure
                // surfaces as the ApplicationException thrown by CheckAndLoadStudyQuerySet.
                DataSet studies = new DataSet();
                studies = CheckAndLoadStudyQuerySet(requestDataSet);
                List<Pellucid_StudyQueryIod> studyQueryList = new List<Pellucid_StudyQueryIod>();
               
                Pellucid_StudyQueryIod _studyQueryIod = new Pellucid_StudyQueryIod();
                string expression = string.Empty;
                DataRow[] dataRow;

                // A SERIES-level request lists the Series rows of one study by exact
                // StudyInstanceUid. Every other level searches the Studies table with substring
                // matches.
                if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "SERIES")
                {
                    // Single quotes are doubled so the value stays inside the literal; a UID never
                    // contains one, so the value normally passes unchanged.
                    expression = "StudyInstanceUid='" + EscapeFilterValue(requestDataSet[DicomTags.StudyInstanceUid]) + "'";
                    dataRow = studies.Tables["Series"].Select(expression);
                }
                else
                {
                    // Each criterion becomes a '%value%' substring match. An absent or empty
                    // attribute yields '%%', which leaves that column unconstrained. For example,
                    // a PatientsName of DOE* becomes like '%DOE%'.
                    expression = "PatientID like '%" + EscapeLikeValue(requestDataSet[DicomTags.PatientId]) + "%'" + "And PatientsName like '%" + EscapeLikeValue(requestDataSet[DicomTags.PatientsName]) + "%' ";
                    expression += "And StudyDescription like '%" + EscapeLikeValue(requestDataSet[DicomTags.StudyDescription]) + "%' ";
                    expression += "And Modality like '%" + EscapeLikeValue(requestDataSet[DicomTags.Modality]) + "%'";
                    dataRow = studies.Tables["Studies"].Select(expression);
                }
                // Each matching row, in table order, becomes one response IOD.
                foreach (DataRow _studyDataRow in dataRow)
                {
                    studyQueryList.Add(GetStudyQueryIodFromStudy(requestDataSet, _studyDataRow));
                }
                studies = null;
                return studyQueryList;
            }

            /// <summary>
            /// Uses the same four substring filters on the Studies table as the study-level search,
            /// so a patient with several studies yields one result per study row.
            /// </summary>
            public static IList<Pellucid_PatientQueryIod> CheckPatientQueryStatusTag(DicomAttributeCollection requestDataSet)
            {
                DataSet studies = new DataSet();
                studies = CheckAndLoadStudyQuerySet(requestDataSet);
                List<Pellucid_PatientQueryIod> patientQueryList = new List<Pellucid_PatientQueryIod>();

                Pellucid_PatientQueryIod patientQueryIod = new Pellucid_PatientQueryIod();
                string expression = "PatientID like '%" + EscapeLikeValue(requestDataSet[DicomTags.PatientId]) + "%'" + "And PatientsName like '%" + EscapeLikeValue(requestDataSet[DicomTags.PatientsName]) + "%' ";
                expression += "And StudyDescription like '%" + EscapeLikeValue(requestDataSet[DicomTags.StudyDescription]) + "%' ";
                expression += "And Modality like '%" + EscapeLikeValue(requestDataSet[DicomTags.Modality]) + "%'";
                DataRow[] dataRow = studies.Tables["Studies"].Select(expression);
                foreach (DataRow _studyDataRow in dataRow)
                {
                    patientQueryList.Add(GetPatientQueryIodFromStudy(requestDataSet, _studyDataRow));
                }
                studies = null;
                return patientQueryList;
            }

            /// <summary>
            /// Null becomes an empty string. Otherwise each ' is doubled, so O'Brien becomes
            /// O''Brien and the DataTable expression literal is not cut short.
            /// </summary>
            private static string EscapeFilterValue(object value)
            {
                return value == null ? string.Empty : value.ToString().Replace("'", "''");
            }

            /// <summary>
            /// Turns a DICOM wildcard value into one fragment for a LIKE '%…%' pattern. The value
            /// is split on * and ?, and only the longest piece is kept; on equal length the earlier
            /// piece wins because the comparison is strict. For example, SM*TH keeps SM, and A?BCD
            /// keeps BCD. Matching therefore uses only that fragment, not the full wildcard
            /// pattern.
            /// </summary>
            private static string EscapeLikeValue(object value)
            {
                string text = string.Empty;
                foreach (string part in EscapeFilterValue(value).Split('*', '?'))
                    if (part.Length > text.Length) text = part;
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (char c in text)
                {
                    // DataTable LIKE syntax treats [, ] and % specially, so each is wrapped in
                    // brackets to be matched literally: 50% becomes 50[%].
                    if (c == '[' || c == ']' || c == '%')
                        builder.Append('[').Append(c).Append(']');
                    else
                        builder.Append(c);
                }
                return builder.ToString();
            }

        #region Load the dataset

            /// <summary>
            /// Checks and loads studies query data set from backend
            /// </summary>
            /// <returns></returns>
            public static DataSet CheckAndLoadStudyQuerySet(DicomAttributeCollection requestCollections)
            {
                Platform.Log(LogLevel.Info, "Check and Load StorageScp Server " + " dataSet ");
                DataSet xmlDataSet = new DataSet();
                string filePath = null;

                // A path that is unset or names no existing file becomes null, which triggers the
                // FileNotFoundException below.
                filePath = (!String.IsNullOrEmpty(QRStudiesXmlFilePath) && File.Exists(QRStudiesXmlFilePath)) ? QRStudiesXmlFilePath : null;

                // The FileNotFoundException and any parse error are both caught and wrapped, so
                // callers only ever see an ApplicationException that carries the configured path
                // and the original exception as its inner exception.
                try
                {
                    Platform.Log(LogLevel.Info, "Check the backend set");
                    if (null == filePath)
                    {
                        throw new FileNotFoundException("xmlFilePath not found...");
                    }

                     xmlDataSet = LoadStudyQuerySetFromXml(filePath);
                    return xmlDataSet;

                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Cannot get StorageScp Server  studies xml file: " + QRStudiesXmlFilePath, ex);
                }
            }

       
            /// <summary>
            /// Checks for the file again itself, so it can also be called directly with another
            /// path. ReadXml infers tables from the document, which must yield the Studies and
            /// Series tables the queries select from.
            /// </summary>
            public static DataSet LoadStudyQuerySetFromXml(string filePath)
            {
                DataSet xmlDataSet = new DataSet();

                if (!File.Exists(filePath))
                    throw new FileNotFoundException("Unable to locate Study Query Retrieved xml file at: " + filePath);

                ReadXmlWithoutDtd(xmlDataSet, filePath);

                return xmlDataSet;
            }

            private static void ReadXmlWithoutDtd(DataSet dataSet, string filePath)
            {
                // DTDs are skipped and no resolver is set, so no external entity or DTD file is
                // fetched while reading.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(filePath, settings))
                {
                    dataSet.ReadXml(reader);
                }
            }
        
        #endregion Load the data set

        #region Studyquery iod

        private static Pellucid_StudyQueryIod GetStudyQueryIodFromStudy(DicomAttributeCollection requestDataSet, DataRow studyRow)
        {
            Pellucid_StudyQueryIod studyQueryIod = new Pellucid_StudyQueryIod();
           
            // Every tag in the request is first added to the result as null. Requested attributes
            // with no value in the row are therefore still returned, as empty.
            foreach (DicomAttribute temp in requestDataSet)
                  studyQueryIod.SetAttributeNull(temp.Tag);
                 

            if (null != studyRow)
            {

                // The series-level response reads only Modality, SeriesDescription and
                // SeriesInstanceUid from the row. Protocol name is a fixed string, and the other
                // series fields are empty strings.
                if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "SERIES")
                {
                    studyQueryIod.DicomAttributeProvider[DicomTags.SeriesDate].SetStringValue(string.Empty);
                    studyQueryIod.DicomAttributeProvider[DicomTags.SeriesTime].SetStringValue(string.Empty);
                    studyQueryIod.DicomAttributeProvider[DicomTags.Modality].SetStringValue(studyRow["Modality"].ToString());
                    studyQueryIod.DicomAttributeProvider[DicomTags.SeriesDescription].SetStringValue(studyRow["SeriesDescription"].ToString());
                    studyQueryIod.DicomAttributeProvider[DicomTags.BodyPartExamined].SetStringValue(string.Empty);
                    studyQueryIod.DicomAttributeProvider[DicomTags.ProtocolName].SetStringValue("Opthalmic Photography");
                    studyQueryIod.DicomAttributeProvider[DicomTags.PatientPosition].SetStringValue(string.Empty);
                    studyQueryIod.DicomAttributeProvider[DicomTags.SeriesInstanceUid].SetStringValue(studyRow["SeriesInstanceUid"].ToString());
                }
                else
                {
                    //Generates UID
                    string studyId = string.Empty;
                    if (studyRow["StudyInstanceUid"] == string.Empty)
                        studyId = DicomUid .GenerateUid().UID;
                      else
                        studyId = studyRow["StudyInstanceUid"].ToString ();
                    studyQueryIod.StudyInstanceUid = studyRow["StudyInstanceUid"].ToString ();         
                    studyQueryIod.AccessionNumber = studyRow["AccessionNumber"].ToString();           
                    studyQueryIod.PatientsSex = studyRow["PatientSex"].ToString();                 
                    studyQueryIod.StudyId = studyRow["StudyId"].ToString();                 
                    studyQueryIod.StudyDescription = studyRow["StudyDescription"].ToString();
                    studyQueryIod.ModalitiesInStudy =studyRow["ModalitiesInStudy"].ToString();

                    // ParseDateTime returns null for empty, unparseable or out-of-range values;
                    // StudyDate is then left at the null set above.
                    DateTime? studyDateTime = ParseDateTime(studyRow["StudyDate"].ToString());

                    //This check is for demo purposes only. In real life, StudyDate will always be in proper date format
                    if (AlwaysUseTodaysDateForOlderStudyDates && studyDateTime.HasValue && DateTimeHelper.GetDateWithNoTime((DateTime)studyDateTime) != DateTimeHelper.GetDateWithNoTime(DateTime.Now))
                    {
                        //Use today's date if study date is older than today's date
                        studyDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                     studyDateTime.Value.Hour, studyDateTime.Value.Minute, studyDateTime.Value.Second);
                    }

                    if (studyDateTime.HasValue)
                       studyQueryIod.StudyDate = studyDateTime;

                    DateTime? birthdateTime = ParseDateTime(studyRow["PatientBirthDate"].ToString());

                    if (AlwaysUseTodaysDateForOlderStudyDates && birthdateTime.HasValue &&DateTimeHelper.GetDateWithNoTime((DateTime)birthdateTime) != DateTimeHelper.GetDateWithNoTime(DateTime.Now))
                    {
                        //Use today's date if birth date is older than today's date
                        birthdateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                     birthdateTime.Value.Hour, birthdateTime.Value.Minute, birthdateTime.Value.Second);
                    }

                    // The value stored as the birth date comes from ParseStoredDate, which reads
                    // the raw row text in the current culture or as yyyyMMdd, with no range check.
                    DateTime? storedBirthDate = ParseStoredDate(studyRow["PatientBirthDate"].ToString());
                    if (storedBirthDate.HasValue)
                        studyQueryIod .PatientsBirthDate = storedBirthDate.Value;
                    studyQueryIod.DicomAttributeProvider[DicomTags.NumberOfStudyRelatedSeries].SetStringValue(studyRow["NumberOfStudyRelatedSeries"].ToString());                
                   
                        // ID and name are set only when the row has a value, so an empty column
                        // keeps the null placeholder rather than storing an empty person name.
                        if (studyRow["PatientID"].ToString()!=string.Empty)
                        {
                            studyQueryIod.PatientId = studyRow["PatientID"].ToString();
                        }
                        if (studyRow["PatientsName"].ToString()!=string.Empty)
                        {
                            studyQueryIod .PatientsName = new PersonName (studyRow["PatientsName"].ToString ());
                        }
                    studyQueryIod.ReferringPhysiciansName = studyRow["ReferringPhysiciansName"].ToString ();
                    // Convert.ToDateTime of a bare time string gives today's date at 00:00:00, so
                    // every study reports midnight as its time.
                    studyQueryIod.StudyTime = Convert.ToDateTime("00:00:00");

                }

            }
            return studyQueryIod;

        }

        #endregion Studyquery iod

        #region Patientquery iod

        //Patientquery iod

        private static Pellucid_PatientQueryIod GetPatientQueryIodFromStudy(DicomAttributeCollection requestDataSet, DataRow studyRow)
        {
            Pellucid_PatientQueryIod patientQueryIod = new Pellucid_PatientQueryIod();

            // As with studies, every requested tag is pre-added as null so it appears in the
            // response even when unfilled.
            foreach (DicomAttribute temp in requestDataSet)
                patientQueryIod.SetAttributeNull(temp.Tag);


            if (null != studyRow)
            {

                // A level of exactly "P" returns only the null placeholders; PATIENT and every
                // other value take the filled branch.
                if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "P")
                {
                }
                else
                {
                  
                    DateTime? birthdateTime = ParseDateTime(studyRow["PatientBirthDate"].ToString());

                    if (AlwaysUseTodaysDateForOlderStudyDates && birthdateTime.HasValue && DateTimeHelper.GetDateWithNoTime((DateTime)birthdateTime) != DateTimeHelper.GetDateWithNoTime(DateTime.Now))
                    {
                        //Use today's date if birth date is older than today's date
                        birthdateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                     birthdateTime.Value.Hour, birthdateTime.Value.Minute, birthdateTime.Value.Second);
                    }
                    DateTime? storedBirthDate = ParseStoredDate(studyRow["PatientBirthDate"].ToString());
                    if (storedBirthDate.HasValue)
                        patientQueryIod.PatientsBirthDate = storedBirthDate.Value;

                    if (studyRow["PatientID"].ToString()!=string.Empty)
                    {
                        patientQueryIod.PatientId = studyRow["PatientID"].ToString();
                    }
                    if (studyRow["PatientsName"].ToString()!=string.Empty)
                    {
                        patientQueryIod .PatientsName = new PersonName (studyRow["PatientsName"].ToString ());
                    }
                    patientQueryIod .PatientsSex =studyRow["PatientSex"].ToString ();
                    // The three counts must be unsigned integers that fit in 16 bits. An empty,
                    // non-numeric or larger value makes Convert.ToUInt16 throw FormatException or
                    // OverflowException, which aborts the whole query.
                    patientQueryIod .NumberOfPatientRelatedInstances = Convert.ToUInt16 (studyRow["NumberOfPatientRelatedInstances"].ToString());
                    patientQueryIod.NumberOfPatientRelatedSeries = Convert.ToUInt16(studyRow["NumberOfPatientRelatedSeries"].ToString());
                    patientQueryIod.NumberOfPatientRelatedStudies = Convert.ToUInt16(studyRow["NumberOfPatientRelatedStudies"].ToString());
                    // These four patient fields are fixed literals, identical for every result and
                    // independent of the row.
                    patientQueryIod.EthnicGroup = "32";
                    patientQueryIod.OtherPatientIds = "23";
                    patientQueryIod.OtherPatientNames = "232";
                    patientQueryIod.PatientComments = "232";
                    patientQueryIod.PatientsBirthTime = Convert.ToDateTime("00:00:00");
                    // Each result gets one referenced-instance item with fixed SOP class and
                    // instance UIDs.
                    ReferencedInstanceSequenceIod referencedInstanceSequenceIod = new ReferencedInstanceSequenceIod();
                    referencedInstanceSequenceIod.ReferencedSopClassUid = "432432.4.234.23.4.234.43";
                    referencedInstanceSequenceIod .ReferencedSopInstanceUid = "31.4.34.13.4.1.431";
                    patientQueryIod .ReferencedInstanceSequenceList.Add(referencedInstanceSequenceIod);

                }

            }
            return patientQueryIod;

        }
        #endregion Patientquery iod

        /// <summary>
        /// An empty string returns null straight away. Otherwise it tries a general
        /// invariant-culture parse, then an exact yyyyMMdd parse for plain eight-digit DICOM dates.
        /// </summary>
        public static DateTime? ParseDateTime(string inpDateTime)
        {
            if (inpDateTime != string.Empty)
            {
                DateTime parsedResult;

                if (DateTime.TryParse(inpDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedResult) || DateTime.TryParseExact(inpDateTime, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedResult))
                {
                    // The bounds are exclusive, so a value equal to either DateTimeHelper limit
                    // returns null, just like an unparseable string.
                    if (parsedResult > DateTimeHelper.MinSqlCeDataTime && parsedResult < DateTimeHelper.MaxSqlCeDataTime)
                        return parsedResult;
                }
            }

            return null;
        }

        /// <summary>Reads a date as the study list stores it: in the machine's culture, or as a DICOM yyyyMMdd date.</summary>
        private static DateTime? ParseStoredDate(string storedDate)
        {
            DateTime parsedResult;
            // Unlike ParseDateTime, this parses in the machine's current culture and applies no
            // range limits. An empty string fails both parses and returns null.
            if (DateTime.TryParse(storedDate, out parsedResult) || DateTime.TryParseExact(storedDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedResult))
                return parsedResult;
            return null;
        }

            #endregion Query Retrieve Methods

        #region Move Methods


        /// <summary>
        ///  QR Scp Move file Method is for study
        /// </summary>
        /// <param name="server"></param>
        /// <param name="requestDataSet"></param>
        /// <param name="message"></param>
         public static void QRScpStudyMoveFile(DicomServer server, DicomAttributeCollection requestDataSet, DicomMessage message)
        {

            DataSet studies = new DataSet();
            studies = CheckAndLoadStudyQuerySet(requestDataSet);
            List<StudyQueryIod> studyQueryList = new List<StudyQueryIod>();

            StudyQueryIod _studyQueryIod = new StudyQueryIod();
            // Must run before any image is sent, because ImageMovingMethod reads the destination
            // AE, IP address and port that this call stores.
            DicomServerName(message);
            string expression = string.Empty;
            DataRow[] dataRow = null;

             // A STUDY level selects every Series row of the given study, and SERIES selects one
             // series. Any other level leaves dataRow null, and enumerating it below throws
             // NullReferenceException.
             if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "STUDY")
             {
                 expression = "StudyInstanceUid='" + EscapeFilterValue(requestDataSet[DicomTags.StudyInstanceUid]) + "'";
                 dataRow = studies.Tables["Series"].Select(expression);
             }
            else  if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "SERIES")
            {
                expression = "SeriesInstanceUid='" + EscapeFilterValue(requestDataSet[DicomTags.SeriesInstanceUid]) + "'";
                dataRow = studies.Tables["Series"].Select(expression);
            }

            #region DataRow
            // Move the Images
            bool cont = false;
            // Each matched series row is handed to ImageMovingMethod in table order.
            foreach (DataRow _studyDataRow in dataRow)
            {
                
                if (!cont)
                {
                    ImageMovingMethod( server, _studyDataRow);
                }
                else
                {
                    break;
                }
           
            }
            #endregion Datarow
           
            studies = null;


        }
         /// <summary>
         /// QR Scp Move file Method is for patient
         /// </summary>
         /// <param name="server"></param>
         /// <param name="requestDataSet"></param>
         /// <param name="message"></param>
         public static void QRScpPatientMoveFile(DicomServer server, DicomAttributeCollection requestDataSet, DicomMessage message)
         {

             DataSet studies = new DataSet();
             studies = CheckAndLoadStudyQuerySet(requestDataSet);
             List<StudyQueryIod> studyQueryList = new List<StudyQueryIod>();

             StudyQueryIod _studyQueryIod = new StudyQueryIod();
             DicomServerName(message);
             string expression = string.Empty;
             DataRow[] dataRow = null;
             // Only a PATIENT level moves anything; for any other level, no rows are selected and
             // nothing is sent.
             if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "PATIENT")
             {
                 string patientQuery = "PatientID='" + EscapeFilterValue(requestDataSet[DicomTags.PatientId]) + "'";
                 // The exact PatientID match finds every study of the patient; each study's Series
                 // rows are then found by its StudyInstanceUid.
                 DataRow[] StudyDataRow = studies.Tables["Studies"].Select(patientQuery);

                 foreach (DataRow _patientDataRow in StudyDataRow)
                 {
                     expression = "StudyInstanceUid='" + _patientDataRow["StudyInstanceUid"].ToString() + "'";

                     dataRow = studies.Tables["Series"].Select(expression);

                     #region DataRow
                     // Move the Images

                     foreach (DataRow _studyDataRow in dataRow)
                     {
                         ImageMovingMethod(server, _studyDataRow);

                     }
                     #endregion Datarow
                     
                 }
             }
            
             studies = null;


         }
         /// <summary>
         /// QR Scp Move file method is for series
         /// </summary>
         /// <param name="server"></param>
         /// <param name="requestDataSet"></param>
         /// <param name="message"></param>
         public static void QRScpSeriesMoveFile(DicomServer  server, DicomAttributeCollection requestDataSet, DicomMessage message)
         {

             DataSet studies = new DataSet();
             studies = CheckAndLoadStudyQuerySet(requestDataSet);
             List<StudyQueryIod> studyQueryList = new List<StudyQueryIod>();

             StudyQueryIod _studyQueryIod = new StudyQueryIod();
             DicomServerName(message);
             string expression = string.Empty;
             DataRow[] dataRow = null;
             // Only SERIES is handled. At any other level, dataRow stays null, so the loop below
             // throws NullReferenceException.
             if ((string)requestDataSet[DicomTags.QueryRetrieveLevel] == "SERIES")
             {
             expression = "SeriesInstanceUid='" + EscapeFilterValue(requestDataSet[DicomTags.SeriesInstanceUid]) + "'";
                 dataRow = studies.Tables["Series"].Select(expression);
             }

             #region DataRow
             // Move the Images

             foreach (DataRow _studyDataRow in dataRow)
             {
                 ImageMovingMethod(server, _studyDataRow);

             }
             #endregion Datarow

             studies = null;


         }

        #endregion Move Methods
        #region Other Methods

         /// <summary>
         /// Image storage method
         /// </summary>
         /// <param name="server"></param>
         /// <param name="dataRow"></param>
         private static void ImageMovingMethod(DicomServer server, DataRow dataRow)
         {
             DicomFile dicomFile = new DicomFile();
            
             // The value read here is a directory path taken from the ImageFilePath column, not a
             // UID.
             string seriesInstanceUid = dataRow["ImageFilePath"].ToString();
             // Only .dcm files directly in that directory are sent; subfolders are not searched. A
             // missing directory throws DirectoryNotFoundException.
             string[] files = Directory.GetFiles(seriesInstanceUid, "*.dcm");
             foreach (string fileName in files)
             {
                 // A separate association is built for each file. The local AE is the called AE of
                 // the incoming association, and the destination comes from the statics set by
                 // DicomServerName. If no node matched, _portNo is empty and Convert.ToInt32
                 // throws FormatException.
                 StorageScu storageScu = new StorageScu(server.AssociationParams.CalledAE.ToString(), _remoteAe, _ipAddress, Convert.ToInt32(_portNo));

                 // The handler is attached before sending so that each instance's completion is
                 // reported.
                 storageScu.ImageStoreCompleted += storageScu_StoreCompleted;
                 
                 storageScu.AddStorageInstance(new StorageInstance(fileName));
                 // BeginSend returns at once and the result is not awaited, so the move method
                 // returns while transfers may still be running.
                 IAsyncResult async = storageScu.BeginSend(SendComplete, storageScu);
                 
             }

         }

         /// <summary>
         /// Writes each stored instance's send status to debug output; no response goes back to the
         /// requester.
         /// </summary>
         private static void storageScu_StoreCompleted(object sender, StorageInstance e)
         {
             StorageScu scu = (StorageScu)sender;
             Debug.Write(e.SendStatus);
         }

         /// <summary>
         /// AsyncState is the StorageScu passed to BeginSend; its count of successful
         /// sub-operations is written to debug output.
         /// </summary>
         private static void SendComplete(IAsyncResult ar)
         {
             StorageScu scu = (StorageScu)ar.AsyncState;
             Debug.Write(scu.SuccessSubOperations);
         }


         /// <summary>
         /// Confirmation message status update
         /// </summary>
         private static void UpdateControls()
         {
          
             // Shows a modal box with the status stored by MessageScu, placed directly after the
             // word Result; nothing appears while the status is null.
             if(_statusofCompleted!=null)
             MessageBox.Show("Result" + _statusofCompleted.ToString(), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
         }

         /// <summary>
         /// Dicom server name stored
         /// </summary>
         /// <param name="message"></param>
         public static void DicomServerName(DicomMessage  message)
         {
             // The settings file is looked up beside the executing assembly, not in the working
             // directory.
             string path = Assembly.GetExecutingAssembly().Location;

             path = Path.GetDirectoryName(path);
             path = Path.Combine(path, "DicomServerSettings.xml");
             DataSet dataSet = new DataSet();
             // Clears the previous destination first, so an unmatched destination leaves empty
             // values rather than those from an earlier move.
             _remoteAe = _ipAddress = _portNo = string.Empty;
             ReadXmlWithoutDtd(dataSet, path);

             // The file must yield a DicomNode table with CallingAetitle, IpAddress and PortNo
             // columns.
             for (int i = 0; i < dataSet.Tables["DicomNode"].Rows.Count; i++)
             {
                 DataRow dataRow = dataSet.Tables["DicomNode"].Rows[i];
                 // The comparison is exact and case-sensitive. When several rows match, the loop
                 // keeps going, so the last matching row wins.
                 if (message.MoveDestination.ToString () == dataRow["CallingAetitle"].ToString())
                 {
                     _remoteAe=message.MoveDestination.ToString ();
                     _ipAddress = dataRow["IpAddress"].ToString();
                     _portNo = dataRow["PortNo"].ToString();
                 }
             }
              

         }
        #endregion Other Methods
    }

}
