/*
 * Code-behind for the patient listing view; it only loads its XAML layout and adds no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Interaction logic for PatientListing.xaml
    /// </summary>
    public partial class PatientListing : UserControl
    {
        public PatientListing()
        {
            InitializeComponent();
        }
    }
}
