using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views.EMR
{
    /// <summary>
    /// Interaction logic for PatientDataExport.xaml
    /// </summary>
    public partial class PatientDataExport : UserControl
    {
        public PatientDataExport()
        {
            // Loads the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
