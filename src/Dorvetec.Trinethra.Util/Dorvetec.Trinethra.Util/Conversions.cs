/*
 * Static helpers that turn comma- or colon-separated coordinate text into drawing or WPF points,
 * rectangles and point lists and back, serialize objects to and from JSON with
 * JavaScriptSerializer, and reshape a quoted string list into nested brackets. They also convert
 * between weeks and years and between kilograms and grams, and derive week counts and ages from a
 * date of birth. The point writers end each pair with a comma, and the readers tolerate that
 * because they pair elements only while two remain. PmaCalculation and ConvertWeeksToYears log
 * failures through Logger and return an empty or null result instead of throwing.
 */
using Dorvetec.Trinethra.Loging;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Web.Script.Serialization;

namespace Dorvetec.Trinethra.Util
{
    public static class Conversions
    {
        public static Action GetPMAcalculation;
        /// <summary>
        /// Converts a string ofpoints seperated by comma into array of points
        /// </summary>
        /// <returns>Point[] array</returns>
        public static System.Drawing.Point[] StringToArrayPointConversion(string listofPoints)
        {
            System.Collections.Generic.List<System.Drawing.Point> pts = new System.Collections.Generic.List<System.Drawing.Point>();
            if (!String.IsNullOrEmpty(listofPoints))
            {
                // A non-numeric entry throws FormatException, which is caught here, so the points
                // parsed before it are still returned.
                try
                {
                    string[] pointString = listofPoints.Split(new char[] { ',' });
                    // Pairs are taken only while two elements remain, so a trailing empty element
                    // or an odd leftover value is dropped: "1,2,3,4," splits into five parts and
                    // yields (1,2) and (3,4).
                    for (int i = 0; i < pointString.Length - 1; i = i + 2)
                    {
                        pts.Add(new System.Drawing.Point(System.Convert.ToInt32(pointString[i]), System.Convert.ToInt32(pointString[i + 1])));
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
            }
            return pts.ToArray();
        }
        /// <summary>
        /// Expects "x,y" and reads only the first two parts. Null or empty input gives (0,0), and
        /// input with no comma throws IndexOutOfRangeException to the caller.
        /// </summary>
        public static System.Windows.Point StringToPointConversion(string mousePosition)
        {
            System.Windows.Point mousePoint = new System.Windows.Point();
            if (!String.IsNullOrEmpty(mousePosition))
            {
                string[] pointString = mousePosition.Split(new char[] { ',' });
                mousePoint.X = System.Convert.ToDouble(pointString[0]);
                mousePoint.Y = System.Convert.ToDouble(pointString[1]);
            }
            return mousePoint;
        }
        /// <summary>
        /// Same as StringToPointConversion but split on a colon, so "12.5:40" gives (12.5, 40).
        /// </summary>
        public static System.Windows.Point StrToPointConversion(string mousePosition)
        {
            System.Windows.Point mousePoint = new System.Windows.Point();
            if (!String.IsNullOrEmpty(mousePosition))
            {
                string[] pointString = mousePosition.Split(new char[] { ':' });
                mousePoint.X = System.Convert.ToDouble(pointString[0]);
                mousePoint.Y = System.Convert.ToDouble(pointString[1]);
            }
            return mousePoint;
        }
        /// <summary>
        /// Reads X, Y, Width, Height in the order RectangleToStringConversion writes them. Fewer
        /// than four parts throws to the caller; empty input gives an all-zero rectangle.
        /// </summary>
        public static System.Drawing.Rectangle StringToRectangleConversion(string boundary)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle();
            if (!String.IsNullOrEmpty(boundary))
            {
                string[] pointString = boundary.Split(new char[] { ',' });
                rect.X = System.Convert.ToInt32(pointString[0]);
                rect.Y = System.Convert.ToInt32(pointString[1]);
                rect.Width = System.Convert.ToInt32(pointString[2]);
                rect.Height = System.Convert.ToInt32(pointString[3]);
            }
            return rect;
        }
        /// <summary>
        /// Converts an array of points to string of points seperated by comma
        /// </summary>
        public static string PointArraytoStringConversion(System.Drawing.Point[] listofPoints)
        {
            if (listofPoints != null && listofPoints.Length > 0)
            {
                System.Text.StringBuilder pointString = new System.Text.StringBuilder();
                for (int i = 0; i < listofPoints.Length; i++)
                {
                    // Every point adds "x,y,", so {(1,2),(3,4)} becomes "1,2,3,4,". The trailing
                    // comma is harmless to StringToArrayPointConversion's pairing loop.
                    pointString.Append(listofPoints[i].X.ToString() + "," + listofPoints[i].Y.ToString() + ",");
                }
                return pointString.ToString();
            }
            else
            {
                return string.Empty;
            }
            
        }
        public static string RectangleToStringConversion(System.Drawing.Rectangle boundary)
        {
            // Writes no trailing comma, producing exactly the four fields
            // StringToRectangleConversion expects.
            return boundary.X.ToString() + "," + boundary.Y.ToString()+ "," + boundary.Width.ToString()+ "," + boundary.Height.ToString();            
        }
        public static string SinglePointtoStringConversion(System.Windows.Point mousePoint)
        {
            return mousePoint.X.ToString() + "," + mousePoint.Y.ToString();
        }
        /// <summary>
        /// Returns a list of points given a comma seperated string
        /// </summary>
        public static System.Collections.Generic.List<System.Windows.Point> StringtoListConvertion(string stringPoints)
        {
            System.Collections.Generic.List<System.Windows.Point> pts = new System.Collections.Generic.List<System.Windows.Point>();
            if (!String.IsNullOrEmpty(stringPoints))
            {
                string[] pointString = stringPoints.Split(new char[] { ',' });
                // Uses the same pairing rule as StringToArrayPointConversion, but there is no try
                // here, so a non-numeric entry throws to the caller.
                for (int i = 0; i < pointString.Length - 1; i = i + 2)
                {
                    pts.Add(new System.Windows.Point(System.Convert.ToDouble(pointString[i]), System.Convert.ToDouble(pointString[i + 1])));
                }
            }
            return pts;
        }
        /// <summary>
        /// Converts list of points to a comma seperated string
        /// </summary>
        /// <returns>Comma seperated points string</returns>
        public static string PointtoStringConversion(System.Collections.Generic.List<System.Windows.Point> points)
        {
            System.Text.StringBuilder pointsString = new System.Text.StringBuilder();
            if (points != null && points.Count > 0)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    // Same "x,y," layout as PointArraytoStringConversion; a null or empty list
                    // yields an empty string.
                    pointsString.Append(points[i].X.ToString() + "," + points[i].Y.ToString() + ",");
                }
            }
            return pointsString.ToString();
        }
        public static System.Windows.Point ConvertStringToPoint(string pupilString)
        {
            // Unlike the other readers this has no empty check. Values are parsed with ToInt32, so
            // "3.5,4" throws FormatException and the returned coordinates are whole numbers.
            string[] pupilCords = pupilString.Split(new char[] { ',' });
            return new System.Windows.Point(System.Convert.ToInt32(pupilCords[0]), System.Convert.ToInt32(pupilCords[1]));
        }

		/// <summary>
		/// converts a given object to a json string
		/// </summary>
		/// <param name="obj">Object</param>
		/// <returns>json string</returns>
		public static string Jsonify(object obj)
        {
            // A null object yields an empty string rather than the JSON text "null".
            if (obj == null) return string.Empty;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return serializer.Serialize(obj);
        }

        /// <summary>
        /// converts a string in the form of json into an object
        /// </summary>
        /// <param name="json">json string</param>
        /// <returns>object</returns>
        public static T Objectify<T>(string json)
        {
            // Null or empty text gives default(T), which is null for reference types and zero for
            // numbers.
            if (String.IsNullOrEmpty(json))
                return default(T);
            else
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Deserialize<T>(json);
            }
        }
		

        /// <summary>
        /// Output: "["Date_Of_Surgery"],["Total_Number_of_Injection"],["Anesthesia_Type"],["Date_of_Last_Injection"],["Total_Number_of_Injection_3_Months"],["Anesthesia_Type_3_Months"],["Date_of_Last_Injection_3_Months"]"
        /// </summary>
        public static string getJsonArray(string st)
        {
            // Input such as ["a","b"] splits on quotes into "[", "a", ",", "b", "]". Removing
            // every one-character piece drops the brackets and separators, leaving a and b, and
            // the result is "[[a],[b]]".
            if (string.IsNullOrEmpty(st) || st == "[]")
            {
                return "";
            }
            else
            {
                string[] IP = st.Split(new char[] { '"' });
                string op = "";
                List<string> IPL = IP.ToList();
                IPL.RemoveAll(x => x.Length == 1);
                foreach (var row in IPL)
                {
                    // The last element is written without a trailing comma so that the outer
                    // brackets close a well-formed list.
                    if (IPL.IndexOf(row) == IPL.Count() - 1)
                    {
                        op += "[" + row + "]";
                    }
                    else
                    {
                        op += "[" + row + "],";
                    }
                }
                op = "[" + op + "]";
                return op;
            }

        }

        /// <summary>
        /// converts number of weeks to Years
        /// </summary>
        public static int? ConvertWeeksToYears(int? weeks)
        {
            try
            {
                if (weeks == null)
                {
                    return null;
                }
                // One week is added before converting, and Math.Round rounds halves to even. For
                // example, 51 weeks gives 52 * 7 / 365 ≈ 0.997, which rounds to 1.
                var convertedYears = (weeks + 1) * 7 / 365.0;
                return (int)Math.Round((double)convertedYears);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Converting Weeks To Years", ex);
                return null;
            }
        }

        /// <summary>
        /// converts number of years to Weeks
        /// </summary>
        public static int? ConvertYearsToWeeks(int? years)
        {
            // Null returns 0 here, whereas ConvertWeeksToYears returns null for null.
            if (years == null)
            {
                return 0;
            }
            // Two years gives 730 / 7 ≈ 104.3, which rounds to 104 weeks.
            var convertedWeeks = years * 365;
            return (int)Math.Round((double)convertedWeeks / 7);
        }

        public static int? ConvertKgToGrams(double? kilograms)
        {
           if (kilograms == null)
            {
                return null;
            }
            else
            {
                var grams = kilograms * 1000;
                // Convert.ToInt32 rounds to the nearest whole gram, with halves going to the even
                // value. A product beyond the Int32 range throws OverflowException.
                var convertedGrams = Convert.ToInt32(grams);
                return convertedGrams;
            }
           
        }

        public static double? ConvertGramsToKG(double? grams)
        {
            // Zero grams is treated like a missing value and returns null rather than 0.
            if (grams == null || grams == 0)
            {
                return null;
            }
            else
            {
                var kilograms = grams / 1000;
                return Convert.ToDouble(kilograms);
            }
        }

        /// <summary>
        /// Adds the time since birth to a gestational "weeks+days" string. For example, born 10
        /// days ago with "30+5": that is 1 week and 3 days, the days total 8, weeks become 2 and
        /// days 1, so the result is "32+1". A null date or null POG throws inside the try, which
        /// logs the error and returns "".
        /// </summary>
        public static string PmaCalculation(DateTime? dateOfBirth, string POG)
        {
            try
            {
                string resultString;
                DateTime? currentDate = System.DateTime.Now;
                DateTime birthDate = (DateTime)dateOfBirth;
                TimeSpan t = currentDate.Value.Subtract(birthDate);
                // t.Days counts whole elapsed days, so any partial day since the birth time is
                // ignored.
                int remainingDaysTaken = t.Days % 7;
                int weeks = t.Days / 7;
                var pogArray = POG.Split(new char[] { '+' });

                if (pogArray.Length > 1)
                {
                    // Underscores are stripped, and a blank part then counts as zero weeks or
                    // days.
                    if (pogArray[0].Contains("_"))
                        pogArray[0] = pogArray[0].Replace("_", string.Empty);
                    if (pogArray[1].Contains("_"))
                        pogArray[1] = pogArray[1].Replace("_", string.Empty);
                    var pogWeeks= 0;
                    var pogDays = 0;
                    if (!string.IsNullOrEmpty(pogArray[0]) && !string.IsNullOrWhiteSpace(pogArray[0]))
                    {
                        pogWeeks = int.Parse(pogArray[0]);
                    }
                    if (!string.IsNullOrEmpty(pogArray[1]) && !string.IsNullOrWhiteSpace(pogArray[1]))
                    {
                        pogDays = int.Parse(pogArray[1]);
                    }
                    var totaldays = remainingDaysTaken + pogDays;
                    // When the days sum to a multiple of 7, the result has no "+days" suffix. For
                    // example, born 9 days ago with "30+5" gives 1 week and 2 days, a total of 7
                    // days, and so "32".
                    if (totaldays % 7 != 0)
                    {
                        weeks = weeks + (totaldays / 7);
                        remainingDaysTaken = totaldays % 7;
                        resultString = (weeks + pogWeeks).ToString() + "+" + remainingDaysTaken.ToString();
                        resultString = resultString.ToString();
                    }
                    else
                    {
                        weeks = weeks + (totaldays / 7);
                        resultString = (weeks + pogWeeks).ToString();
                    }
                }
                else
                {
                    // A POG without '+' adds its number to the elapsed weeks and keeps the elapsed
                    // leftover days. An empty POG counts as zero weeks.
                    if (pogArray[0] == "")
                    {
                        pogArray[0] = "0";
                    }
                    resultString = (weeks + int.Parse(pogArray[0])).ToString() + "+" + remainingDaysTaken.ToString();
                    resultString = resultString.ToString();
                }
                resultString = resultString.ToString();
                return resultString;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error calculating pma value", ex);
                return string.Empty;
            }
        }

        public static int CalculateDobToWeeks(DateTime? dob_dt)
        {
            if (dob_dt != null)
            {
                // Uses fractional TotalDays floored after dividing by 7, so 13.9 days gives 1
                // week. A null date returns 0.
                return (int)Math.Floor((System.DateTime.Now - (DateTime)dob_dt).TotalDays / 7);
            }
            else
            {
                return 0;
            }
        }

        public static int CalculateAge(DateTime dateOfBirth)
        {
            int age = 0;

            // Calculate the age
            age = DateTime.Now.Year - dateOfBirth.Year;

            // Go back a year if the birthday has not come yet this year
            DateTime today = DateTime.Now;
            // Subtracts a year when this year's birthday has not yet come. For example, someone
            // born on 29 February has not had a birthday by 28 February of a non-leap year, since
            // the day 28 is less than 29.
            if (today.Month < dateOfBirth.Month || (today.Month == dateOfBirth.Month && today.Day < dateOfBirth.Day))
                age--;
            return age;
        }
    }
}
