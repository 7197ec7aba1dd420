/*
 * Reads image rows for active patients' visits created within a date range from SQL Server and
 * writes one DICOM export per visit through DicomCreation.ToCreateDicomFile. A single query fills
 * one DataTable, which is then split by distinct VisitID. The first row of each visit's rows
 * supplies the patient and visit fields, which are held in instance fields and overwritten on
 * every visit. The static Images list is cleared and refilled for each visit before being passed
 * on. Any exception is printed to the console and reported to the caller as false.
 */
namespace DicomExport
{
    #region USING DIRECTIVES

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;

    #endregion

    /// <summary>
    /// Class for Fetching Images and Saving as DCM file
    /// </summary>
    internal class ConvertToDCM
    {
        #region GLOBAL VARIABLES

        /// <summary>
        /// Connection string
        /// </summary>
        public static string ConnectionString = string.Empty;

        /// <summary>
        /// List of files to generate Dicom Files.
        /// </summary>
        private static List<string> Images = new List<string>();

        /// <summary>
        /// List of DCMFiles generated.
        /// </summary>
        public static List<string> DcmFiles = new List<string>();

        /// <summary>
        /// Varibale For mrn of Patient
        /// </summary>
        private string MRN;

        /// <summary>
        /// Variable For FirstName of Patient
        /// </summary>
        private string FirstName;

        /// <summary>
        /// Variable For Gender of Patient
        /// </summary>
        private string Gender;

        /// <summary>
        /// Variable For DateOfBirth of Patient
        /// </summary>
        private string DateOfBirth;

        /// <summary>
        /// Variable For LastName of Patient
        /// </summary>
        private string LastName;

        /// <summary>
        /// Variable for Age of Patient
        /// </summary>
        private string Age = "1";

        /// <summary>
        /// Variable For Fullname of Patient
        /// </summary>
        private string FullName;

        /// <summary>
        /// Variable for Date of Visit
        /// </summary>
        private DateTime VisitDate;

        /// <summary>
        /// Chief Complaint for the Patient Visit
        /// </summary>
        private string Complaint;

        /// <summary>
        /// Variable for Laterality
        /// </summary>
        private string Laterality;
        #endregion

        #region METHOD DEFINITIONS

        /// <summary>
        /// Function to convert image to DCM File
        /// </summary>
        /// <returns>bool</returns>
        public bool Fun_ConvertToDCM(DateTime startDate, DateTime endDate, string DCMFilePath)
        {
            try
            {
                // ConnectionString is static, so every instance shares the value read here from
                // the application config; a missing entry throws on ToString and ends in the
                // catch.
                ConnectionString = ConfigurationManager.ConnectionStrings["TrinethraConnectionString"].ToString();
                Console.WriteLine("DICOM export started...");

                DataTable dt = new DataTable();
                using (SqlConnection mySQLconnection = new SqlConnection(ConnectionString))
                {
                    // Inner joins leave out visits without images and patients lacking a
                    // ContactDetails or PersonalDetails row; several contact rows for one patient
                    // repeat that patient's image rows.
                    SqlDataAdapter da = new SqlDataAdapter(@"select PV.VisitID,P.PatientId,I.ImageID,PV.VisitDate,P.MRN, I.Laterality,I.ImagePath, PD.FirstName,PD.LastName,PD.Gender,PD.Age,PD.DateOfBirth from  PatientVisits PV join Images I on PV.VisitID = I.VisitID join Patients P on PV.PatientID = P.PatientID join ContactDetails PC on P.PatientID = PC.PatientID join PersonalDetails PD on P.PatientId = PD.PatientID where PV.DateCreated >= @startDate AND PV.DateCreated <= @endDate AND P.Active = 1", mySQLconnection);
                    // Both bounds are inclusive, and the dates go in as typed parameters rather
                    // than as formatted SQL text.
                    da.SelectCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
                    da.SelectCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
                    // Fill opens and closes the connection itself; the filled table stays usable
                    // after the using block disposes the connection.
                    da.Fill(dt);
                }
               
                // Distinct yields each visit once, so ToCreateDicomFile is called once per visit;
                // Field<int> throws if VisitID is not stored as int.
                foreach (int VisitId in dt.AsEnumerable().Select(PD => PD.Field<int>("VisitID")).Distinct())
                {
                   
                    // Images is static and shared, so it must be emptied here or the previous
                    // visit's paths would be sent with this one.
                    Images.Clear();

                    // CopyToDataTable throws on an empty sequence, but VisitId came from dt, so at
                    // least one row always matches.
                    DataTable ImageList = dt.AsEnumerable().Where(r => r.Field<int>("VisitID") == VisitId).CopyToDataTable();

                    if (ImageList != null && ImageList.Rows.Count>0)
                    {
                        Console.WriteLine("ImageList: " + ImageList.Rows.Count);
                        // Every demographic value comes from the first row only, on the assumption
                        // that all rows of a visit describe the same patient.
                        string key = ImageList.Rows[0]["MRN"].ToString();
                        // A DBNull column gives an empty string from ToString, so missing values
                        // end up as "".
                        Age = string.IsNullOrEmpty(ImageList.Rows[0]["Age"].ToString()) ? "" : ImageList.Rows[0]["Age"].ToString();
                        // The value is turned into a string and parsed back with the current
                        // culture's rules.
                        VisitDate = Convert.ToDateTime(ImageList.Rows[0]["VisitDate"].ToString());
                        Gender = string.IsNullOrEmpty(ImageList.Rows[0]["Gender"].ToString()) ? "" : ImageList.Rows[0]["Gender"].ToString();
                        DateOfBirth = string.IsNullOrEmpty(ImageList.Rows[0]["DateOfBirth"].ToString()) ? "" : ImageList.Rows[0]["DateOfBirth"].ToString();
                        FirstName = string.IsNullOrEmpty(ImageList.Rows[0]["FirstName"].ToString()) ? "" : ImageList.Rows[0]["FirstName"].ToString();
                        LastName = string.IsNullOrEmpty(ImageList.Rows[0]["LastName"].ToString()) ? "" : ImageList.Rows[0]["LastName"].ToString();
                        // With both names empty the join is " ", which is whitespace, so "Name Not
                        // Disclosed" is used; with only FirstName "Ann" the result is "Ann " with
                        // a trailing space.
                        FullName = string.IsNullOrWhiteSpace(FirstName + " " + LastName) ? "Name Not Disclosed" : (FirstName + " " + LastName);
                        Laterality = string.IsNullOrEmpty(ImageList.Rows[0]["Laterality"].ToString()) ? "" : ImageList.Rows[0]["Laterality"].ToString();

                        foreach (DataRow dr in ImageList.Rows)
                        {
                            if (dr["ImagePath"] != null)
                            {
                                Images.Add(dr["ImagePath"].ToString());
                            }
                        }
                        // The visit time formatted as yyyyMMddHHmmss gives a 14-digit string, and
                        // the MRN is passed as the key; Laterality is read above but is not
                        // passed.
                        DicomCreation.ToCreateDicomFile(VisitDate.ToString("yyyyMMddHHmmss"), key, FullName, Gender, Convert.ToString(DateOfBirth), Age, VisitDate, "Ophthalmic Photography Image", "OP", "", "", DCMFilePath, Images);
                    }
                    else
                    {
                        Console.WriteLine("No images to export");
                    }
                }
               
                Console.WriteLine("DICOM export ended...");

                // Returns true even when no rows matched the date range.
                return true;
            }
            catch (Exception e)
            {
                // Only the message is logged; the stack trace is dropped and the caller sees just
                // false.
                Console.WriteLine(e.Message);
                return false;
            }
        }
        #endregion
    }
}
