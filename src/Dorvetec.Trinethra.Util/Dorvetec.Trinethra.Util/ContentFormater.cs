namespace Dorvetec.Trinethra.Util
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Management;
    /// <summary>
    /// Static helpers for display text, folder copying and identifiers.
    /// </summary>
    public class ContentFormater
    {
        /// <summary>
        /// Joins the non-empty arguments with single spaces, e.g. ("a", null, "b") gives "a b".
        /// Returns null when args is null or nothing is left after filtering.
        /// </summary>
        public static string CreateCsv(params string[] args)
        {
            if (args!=null)
            {
                // Only null and empty strings are removed. Whitespace-only entries are kept and
                // joined.
                args = args.Where(val => !string.IsNullOrEmpty(val)).ToArray();
                if (args.Length == 1)
                {
                    // A single remaining value is returned unchanged, with no spacing added.
                    return args[0];
                }
                else
                {
                    StringBuilder value = new StringBuilder(); 
                    int count = 0;
                    foreach (string item in args)
                    {
                        if (!string.IsNullOrEmpty(item) || !string.IsNullOrWhiteSpace(item))
                        {
                            value.Append(item);
                            // count runs over the filtered array, so no trailing space follows the
                            // last item.
                            if (count < args.Length-1)
                            {
                                value.Append(" ");
                            }
                        }
                        count++;
                    }
                    return !string.IsNullOrEmpty(value.ToString()) ? value.ToString() : null;
                }
            }
            else
            {
                //should return null, so that while appending strings, null will be discarded.
                return null;
            }
        }

        /// <summary>
        /// When text has at least length characters, the result is exactly length characters:
        /// ("abcdefgh", 6) gives "abc...", and ("abcdef", 6) also gives "abc...". A length below 3
        /// makes Substring throw when shortening applies.
        /// </summary>
        public static string AppendElipses(string text, int length)
        {
            if (!string.IsNullOrEmpty(text) && text.Length>=length)
            {
                return text.Substring(0, length-3)+"...";
            }
            
            return text;
        }

        /// <summary>
        /// Only "L" and "OS" map to LEFT. Every other non-empty value, including unknown codes,
        /// maps to RIGHT. Null or empty input gives null.
        /// </summary>
        public static string GetLaterality(string side)
        {
            if (!string.IsNullOrEmpty(side))
            {
                if (side=="L" || side == "OS")
                {
                    return "LEFT";
                }
                else
                {
                    return "RIGHT";
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the member's Description attribute text, or else its name. A combined flags
        /// value formats as "A, B", GetMember finds no match, and the plain ToString text is
        /// returned.
        /// </summary>
        public static string Stringify<T>(T enumValue)
        {
            var memInfo = enumValue.GetType();
            if (!memInfo.IsEnum)
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");

            var memberInfo = memInfo.GetMember(enumValue.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attrs = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                }
            }
            return enumValue.ToString(); 
        }
    
        /// <summary>
        /// Copies the tree recursively. A missing source does nothing. File.Copy without overwrite
        /// throws IOException if a destination file already exists.
        /// </summary>
        public static void CopyFolder(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                //  if folder doesn't exist, create the folder.
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }

                // Get all files in source folder.
                string[] files = Directory.GetFiles(source);
                foreach (string file in files)
                {
                    // Create destination file path using source folder file.
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destination, name);

                    // Copy source file to destination file.
                    File.Copy(file, dest);
                }


                // Get all sub folders in source folder.
                string[] folders = Directory.GetDirectories(source);
                foreach (string folder in folders)
                {
                    // Create destination subfolder path using source subfolder.
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destination, name);

                    // Copy source subfolder to destinationsubfolder recursively.
                    CopyFolder(folder, dest);
                }
            }
        }

        /// <summary>
        /// Same as the two-argument overload, but overwrite is passed to every File.Copy and every
        /// nested call.
        /// </summary>
        public static void CopyFolder(string source, string destination, bool overwrite)
        {
            if (Directory.Exists(source))
            {
                //  if folder doesn't exist, create the folder.
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }

                // Get all files in source folder.
                string[] files = Directory.GetFiles(source);
                foreach (string file in files)
                {
                    // Create destination file path using source folder file.
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destination, name);

                    // Copy source file to destination file.
                    File.Copy(file, dest, overwrite);
                }


                // Get all sub folders in source folder.
                string[] folders = Directory.GetDirectories(source);
                foreach (string folder in folders)
                {
                    // Create destination subfolder path using source subfolder.
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destination, name);

                    // Copy source subfolder to destinationsubfolder recursively.
                    CopyFolder(folder, dest, overwrite);
                }
            }
        }

        /// <summary>
        /// Base64 of the 8 tick bytes is 12 characters, and 11 once the trailing '=' is trimmed.
        /// With a 3-character prefix that makes 3 + 6 + 11 = 20, so nothing is cut. A longer prefix
        /// loses tick characters. A prefix under 3 characters leaves fewer than 20 and Substring
        /// throws.
        /// </summary>
        public static string GetUniqueID(string prefix)
        {
            StringBuilder sb = new StringBuilder();
            // Capacity only presizes the buffer and does not limit the length.
            sb.Capacity = 24; // XXXYYMMDD24CHAR: XXX in 3 char, YYMMDD is date and time is 8 bit and the remaining 8-bits is the number generated by conversion logic used for GUID.
            sb.AppendFormat("{0}", prefix);
            sb.AppendFormat("{0}", DateTime.Now.ToString("yyMMdd"));
            //Convert date and time to 8-digit alpha numeric code and append to it
            string base64Str = Convert.ToBase64String(BitConverter.GetBytes(DateTime.Now.Ticks)).Replace('+', '0').Replace('/', '0').TrimEnd('=');
            sb.Append(base64Str);

            return sb.ToString().Substring(0,20); //Due to the GUID generation logic from time, the total length of GUID is between 20 and 24.
                                                   //It is fixed to 20 charectors
        }

        /// <summary>
        /// Result is "prefix-serial". An empty serial still leaves the trailing '-'.
        /// </summary>
        public static string GetWorkstationId(string prefix)
        {
             StringBuilder motherboardSerialNumber = new StringBuilder();
            motherboardSerialNumber.AppendFormat("{0}-", prefix);
            motherboardSerialNumber.Append(GetMotherboardSerialNumber());

            return motherboardSerialNumber.ToString();
        }

        /// <summary>
        /// Windows-only WMI query. With several baseboards the last serial wins, and with none the
        /// result is an empty string.
        /// </summary>
        private static string GetMotherboardSerialNumber()
        {
            string s_SerialNu = "";
            ManagementObjectSearcher baseboard = new ManagementObjectSearcher("Select * from Win32_BaseBoard");

            foreach (ManagementObject wmi1 in baseboard.Get())
            {
                s_SerialNu = wmi1["SerialNumber"].ToString().Trim();
            }
            s_SerialNu = s_SerialNu.Replace("/", string.Empty);
            return s_SerialNu;
        }
    
        public static string GetImageName(Laterality laterality)
        {
            return null;
        }
    }
}
