using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Licence activation window (LicenseActivator): licence file, activation ID and the registration details.
    /// </summary>
    public partial class LicenseActivation : Window
    {
        public LicenseActivation()
        {
            InitializeComponent();
        }
    }
}
