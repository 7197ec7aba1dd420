/*
 * Code-behind for a data import view whose hyperlinks open the linked file in the Windows "Open
 * with" chooser.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Dorvetec.Trinethra.UI.Views.EMR
{
    /// <summary>
    /// Interaction logic for PatientDataImport.xaml
    /// </summary>
    public partial class PatientDataImport : UserControl
    {
        public PatientDataImport()
        {
            InitializeComponent();
        }

        #region EventHandlers
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's URI text becomes a full path, which rundll32 hands to shell32's
            // OpenAs_RunDLL entry point.
            var filePath = Path.GetFullPath(e.Uri.ToString());
            System.Diagnostics.Process.Start("rundll32.exe", "shell32.dll, OpenAs_RunDLL " + filePath);

        }
        #endregion

    }
}
