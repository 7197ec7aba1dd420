/*
 * Static checks for form input: most methods take one field value and return false when its
 * length, numeric range or characters are out of bounds, while StringValidator picks an allowed
 * character set by the name of the text box being typed into. Each method builds its regex on
 * every call, and no state is shared between calls. Apart from ValidateMrn and ValidateDate, the
 * field checks accept a null or empty value, so a field left blank passes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dorvetec.Trinethra.Validation
{
    public static class InputValidator
    {
        #region MRN Validation
        public static bool ValidateMrn(string mrn)
        {
            // The negated class matches any character that is not a letter, digit, combining mark,
            // space separator or hyphen, so one such character rejects the MRN. Unlike the other
            // checks, null or empty fails here, and the length must be 2 to 20.
            Regex specialCharacters = new Regex(@"[^\p{L}\p{N}\p{Mc}\p{Mn}\p{Zs}-]");
            if (String.IsNullOrEmpty(mrn) || mrn.Length < 2 || mrn.Length > 20 || specialCharacters.IsMatch(mrn))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Phone Number Validation
        public static bool ValidatePhoneNumber(string phone)
        {
            Regex specialCharacters = new Regex(@"[^\p{L}\p{N}\p{Mc}\p{Mn}\p{Zs}-()/.]");
            // Blank passes; otherwise the number needs 6 to 20 characters and no character the
            // class rejects.
            if (!String.IsNullOrEmpty(phone) && (phone.Length < 6 || phone.Length > 20 || specialCharacters.IsMatch(phone)))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Age Validation
        public static bool ValidateAge(int? age)
        {
            Regex specialCharacters = new Regex(@"[^\p{N}]");
            // Null passes; otherwise the age must fall in 1 to 999, so 0 fails and 999 passes.
            if (age != null && (age < 1 || age > 999 || specialCharacters.IsMatch(age.ToString())))
            {
                return false;
            }
            return true;
        }
        #endregion
                                
        #region Age Validation - for NEONATAL HEARING SCREEN WITHOUT RESULTS PAGE
        public static bool ValidateAgeForNeoHD(int? age)
        {
            Regex specialCharacters = new Regex(@"[^\p{N}]");
            // Same as ValidateAge but the range is 0 to 9999, so an age of 0 passes here.
            if (age != null && (age < 0 || age > 9999 || specialCharacters.IsMatch(age.ToString())))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Name Validation
        public static bool ValidateName(string name)
        {
            Regex specialCharacters = new Regex(@"[^\p{L}\p{N}\p{Mc}\p{Mn}\p{Zs}-/.]");
            // Blank passes; a longer name fails at 25 characters.
            if (!String.IsNullOrEmpty(name) && (name.Length < 1 || name.Length > 24 || specialCharacters.IsMatch(name)))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Email Validation
        public static bool ValidateEmail(string email)
        {
            Regex specialCharacters = new Regex(@"[^\p{L}\p{N}\p{Mc}\p{Mn}/./@-]");
            // Only the characters are checked, so any length passes and no @ or dot is required.
            if (!String.IsNullOrEmpty(email) && specialCharacters.IsMatch(email))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Date Validation
        public static bool ValidateDate(string year, string month, string date)
        {
            // Only presence is checked: "2023", "02", "31" passes even though that day does not
            // exist.
            return !String.IsNullOrEmpty(year) && !String.IsNullOrEmpty(month) && !String.IsNullOrEmpty(date);
        }
        #endregion
		#region Textbox Validation  EnrolementOfPatientsPage
        /// <summary>
        /// Returns true when every character of text is allowed for the box named textboxname;
        /// textlength and textIndex matter only to the weight, pressure and pog_tbx cases, and
        /// tbxText only to pog_tbx.
        /// </summary>
        public static bool StringValidator(string text, string textboxname, int textlength, string tbxText, int textIndex)
        {
            // An empty pattern matches every string, so a box name not listed below makes the
            // method return false for any text.
            Regex PatternMatcher = new Regex("");
            switch (textboxname)
            {
                case "LastNameTextInput":
                case "FirstNameTxt":
                case "GuardianNameTxt":
                case "operator_common":
                case "referredDoctor":
                case "classification":
                case "readingDoctor_common":
                case "readingDoctor":
                case "pathology":
                case "operator":
                case "location":
                    PatternMatcher = new Regex("[^A-Za-z]");
                    break;
                case "MRNTxt":
                    PatternMatcher = new Regex("[^-A-Za-z0-9]");
                    break;
                case "ParentNameTxt":
                case "StateTxt":
                case "CityTxt":
                case "CountryTxt":
                    PatternMatcher = new Regex("[^A-Za-z0-9\\s]");
                    break;
                case "AadharTxt":
                    PatternMatcher = new Regex(@"[^A-Za-z0-9]");
                    break;
                case "Systolic_Pressure":
                case "BirthWeightTxt":
                case "WeightDecimalTxt":
                case "HeightDecimalTxt":
                case "Diastolic_Pressure":
                    // In an empty box the first character must be 1 to 9, so a leading 0 or dot is
                    // refused; after that digits and dots are allowed, e.g. "5" then ".".
                    if (textlength == 0)
                    {
                        PatternMatcher = new Regex("[^1-9]");
                    }
                    else
                    {
                        PatternMatcher = new Regex("[^0-9.]");
                    }
                    break;
                case "BirthweightTxt":
                case "ods_refraction":
                case "odc_refraction":
                case "osc_refraction":
                case "oss_refraction":
                case "weightTxt":
                case "PhoneTxt":
                case "oss":
                case "osc":
                case "ods":
                case "odc":
                case "ipd":
                    // Allows digits, hyphen, plus, slash, parentheses and dot.
                    PatternMatcher = new Regex("[^-0-9/+/(/)/./]");
                    break;
                case "ospupildia":
                case "odpupildia":
                case "odpupildia_refraction":
                case "ospupildia_refraction":
                    PatternMatcher = new Regex("[^0-9.]");
                    break;
                case "MobileTxt":
                    PatternMatcher = new Regex("[^+0-9]+");
                    break;
                case "EmailTxt":
                    // Allows letters, digits, hyphen, slash, underscore, hash, dot and @.
                    PatternMatcher = new Regex("[^-A-Za-z0-9/_/#/.././@]");
                    break;
                case "ZipTxt":
                    PatternMatcher = new Regex("[^-A-Za-z0-9]");
                    break;
                case "AgeTxt":
                    PatternMatcher = new Regex("[^0-9+]+");
                    break;
                case "pog_tbx":
                    // tbxText must have at least two characters, and its second one must be "_" or
                    // a digit or Int32.Parse throws; e.g. textIndex 1 with "8" there returns false
                    // because 8 > 7.
                    string[] Ages_of_gestation = tbxText.ToCharArray().Select(c => c.ToString()).ToArray();
                    // At positions 0 and 1 digits and plus are allowed; from position 2 on only 0
                    // to 7 and plus.
                    if (textIndex == 1 && Ages_of_gestation[1] != "_" && Int32.Parse(Ages_of_gestation[1]) > 7)
                        return false;
                    else if (textIndex < 2)
                        PatternMatcher = new Regex("[^0-9+]+");
                    else
                        PatternMatcher = new Regex("[^0-7+]+");
                    break;                
            }

            // Every pattern is a negated class, so a single match means a disallowed character;
            // empty text passes all listed boxes.
            return !PatternMatcher.IsMatch(text);
        }
        #endregion
    }
}
