/*
 * Opens a fixed-size window centred on screen that loads EULA.rtf from the program's base
 * directory into a read-only, scrollable rich text box.
 */
using Dorvetec.Trinethra.Loging;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// Shows the end-user licence agreement installed beside the program (EULA.rtf), read-only.
    /// </summary>
    public class EULA : Window
    {
        private const string EulaFile = "EULA.rtf";

        public EULA()
        {
            Title = "EULA";
            Width = 700;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var box = new RichTextBox
            {
                IsReadOnly = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            try
            {
                // Builds the path from the application's base directory, not the current working
                // directory, so it does not depend on where the program was launched.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EulaFile);
                using (var stream = File.OpenRead(path))
                {
                    var range = new TextRange(box.Document.ContentStart, box.Document.ContentEnd);
                    // Replaces the whole document (start to end) with the RTF content of the file.
                    range.Load(stream, DataFormats.Rtf);
                }
            }
            catch (Exception ex)
            {
                // On a missing or unreadable file the error is logged and the window still opens,
                // showing an empty box.
                Logger.LogError("Error while loading the EULA", ex);
            }
            Content = box;
        }
    }
}
