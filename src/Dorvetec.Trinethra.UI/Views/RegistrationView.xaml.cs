/*
 * Loads the registration page's XAML layout in its constructor; the code-behind adds no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Patient registration page (Registration).
    /// </summary>
    public partial class RegistrationView : UserControl
    {
        public RegistrationView()
        {
            InitializeComponent();
        }
    }
}
