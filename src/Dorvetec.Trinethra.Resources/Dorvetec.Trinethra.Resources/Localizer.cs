using Dorvetec.Trinethra.Loging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Dorvetec.Trinethra.Resources
{
    /// <summary>
    /// Texts of the screens and messages by key, from the string table of the chosen language
    /// (Strings/&lt;language&gt;.xml in this assembly; English when the language has no table), and the application style.
    /// </summary>
    public static class Localizer
    {
        private const string DefaultLanguage = "en";
        private const string TablePrefix = "Dorvetec.Trinethra.Resources.Strings.";
        private const string StyleUri = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Styles/AppStyles.xaml";

        private static readonly object sync = new object();
        private static Dictionary<string, string> texts;
        private static Dictionary<string, string> defaultTexts;
        private static string language;

        /// <summary>
        /// Name of the language whose table is in use ("en" until another is chosen).
        /// </summary>
        public static string Language
        {
            get
            {
                EnsureLoaded();
                return language;
            }
        }

        /// <summary>
        /// Picks the string table for the culture ("de-DE" is looked for as "de-DE", then "de"); English when there is none.
        /// </summary>
        public static void SetLanguage(string culture)
        {
            try
            {
                var names = new List<string>();
                if (!string.IsNullOrEmpty(culture))
                {
                    names.Add(culture);
                    var neutral = culture.Split('-')[0];
                    if (neutral != culture)
                    {
                        names.Add(neutral);
                    }
                }
                names.Add(DefaultLanguage);
                foreach (var name in names)
                {
                    var table = LoadTable(name);
                    if (table != null)
                    {
                        lock (sync)
                        {
                            texts = table;
                            language = name;
                        }
                        Logger.LogInfo("Language set to " + name);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while setting the language " + culture, ex);
            }
        }

        /// <summary>
        /// Text for the key in the chosen language, else in English, else the key itself.
        /// </summary>
        public static string GetText(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            EnsureLoaded();
            string text;
            if (texts.TryGetValue(key, out text) || defaultTexts.TryGetValue(key, out text))
            {
                return text;
            }
            Logger.LogInfo("No text for the key " + key);
            return key;
        }

        /// <summary>
        /// Merges the application brushes and styles (Styles/AppStyles.xaml) into the running application's resources.
        /// </summary>
        public static void SetStyle()
        {
            try
            {
                MergeStyle();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while setting the application style", ex);
            }
        }

        private static void MergeStyle()
        {
            var dictionary = new ResourceDictionary { Source = new Uri(StyleUri, UriKind.Absolute) };
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }

        private static void EnsureLoaded()
        {
            lock (sync)
            {
                if (defaultTexts == null)
                {
                    defaultTexts = LoadTable(DefaultLanguage) ?? new Dictionary<string, string>();
                }
                if (texts == null)
                {
                    texts = defaultTexts;
                    language = DefaultLanguage;
                }
            }
        }

        private static Dictionary<string, string> LoadTable(string name)
        {
            var resourceName = Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n, TablePrefix + name + ".xml", StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
            {
                return null;
            }
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                var table = new Dictionary<string, string>();
                foreach (var item in XDocument.Load(stream).Descendants("string"))
                {
                    table[(string)item.Attribute("key")] = item.Value;
                }
                return table;
            }
        }
    }
}
