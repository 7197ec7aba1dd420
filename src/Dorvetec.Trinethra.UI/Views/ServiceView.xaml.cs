using System.Windows;
using System.Windows.Controls;
using Dorvetec.Trinethra.VM.ViewModels.Settings;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Service tab (Service): service password, product and image quality thresholds.
    /// </summary>
    public partial class ServiceView : UserControl
    {
        public ServiceView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is Service vm)
            {
                vm.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
