/*
 * Loads localized error definitions from an XML resource embedded in this assembly, then looks up
 * a message, icon and text color by numeric error code. Load must run before the lookups. Until it
 * does, and for codes that are not found, each getter falls back to its own default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Xml.Linq;

namespace Dorvetec.Trinethra.Util
{
    public static class ErrorCodes
    {
        private class Error
        {
            public int Id { get; set; }
            public string Message { get; set; }
            public string Icon { get; set; }
            public string Color { get; set; }
        }

        public static int LastError { get; set; }

        private static List<Error> errors;

        /// <summary>
        /// An unknown code makes Find return null, and reading Message then throws. That exception,
        /// or a list that is still null, is caught and becomes "Unknown Error", the same result as
        /// an entry with an empty message.
        /// </summary>
        public static string GetErrorMessage(int code)
        {
            try
            {
                var msg = errors.Find(e => { return e.Id == code; }).Message;
                return string.IsNullOrEmpty(msg) ? "Unknown Error" : msg;
            }
            catch (Exception)
            {
                return "Unknown Error";
            }
        }

        /// <summary>
        /// Returns an empty string when Load has not run yet, but null when the list exists and the
        /// code is not in it.
        /// </summary>
        public static string GetErrorIcon(int code)
        {
            return (errors != null ? errors.Find(e => { return e.Id == code; })?.Icon : "");
        }

        /// <summary>
        /// Falls back to the LightSecondaryTextColor resource name when the list is missing, the
        /// code is unknown or the entry has no color.
        /// </summary>
        public static string GetTextColor(int code)
        {
            var colorname = errors?.Find(e => { return e.Id == code; })?.Color;
            return string.IsNullOrEmpty(colorname) ? "LightSecondaryTextColor" : colorname;
        }

        /// <summary>
        /// Replaces the whole list on each call, so calling it again with another locale rebuilds
        /// every entry.
        /// </summary>
        public static void Load(string locale)
        {
            errors = new List<Error>();
            using (Stream stream = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("Dorvetec.Trinethra.Util.Errors.xml"))
            {
                foreach (var item in XDocument.Load(stream).Descendants("error"))
                {

                    // Matching is a substring test on the message element's first attribute, so
                    // locale "en" also matches a value such as "en-US". If nothing matches, the
                    // English entry is used, and if that is also absent the message stays null.
                    var msg = (string)item.Descendants().Where(p => p.Name == "message" && p.FirstAttribute.Value.Contains(locale)).FirstOrDefault();
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = (string)item.Descendants().Where(p => p.Name == "message" && p.FirstAttribute.Value.Contains("en")).FirstOrDefault();
                    }

                    var icon = (string)item.Descendants().Where(p => p.Name == "icon").FirstOrDefault();
                    var color = (string)item.Descendants().Where(p => p.Name == "color").FirstOrDefault();

                    // The id attribute is required: the int conversion throws if it is missing or
                    // not a number, which ends the load with only the earlier entries in the list.
                    errors.Add(new Error { Id = (int)item.Attribute("id"), Message = msg, Icon = icon, Color = color });
                }
            }
        }

    }
}
