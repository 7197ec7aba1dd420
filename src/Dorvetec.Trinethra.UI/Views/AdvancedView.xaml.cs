using System.Windows;
using System.Windows.Controls;
using Dorvetec.Trinethra.VM.ViewModels.Settings;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Advanced settings tab (Advanced): service password, product and image quality thresholds.
    /// </summary>
    public partial class AdvancedView : UserControl
    {
        public AdvancedView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is Advanced vm)
            {
                vm.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
