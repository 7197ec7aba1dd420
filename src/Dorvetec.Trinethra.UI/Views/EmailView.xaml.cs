using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// E-mail settings tab (Email): provider, patient mail and the registered sender addresses.
    /// </summary>
    public partial class EmailView : UserControl
    {
        public EmailView()
        {
            InitializeComponent();
        }
    }
}
