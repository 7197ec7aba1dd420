using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Network settings tab (NetworkConfigurations): tele server and DICOM nodes.
    /// </summary>
    public partial class NetworkConfigurationsView : UserControl
    {
        public NetworkConfigurationsView()
        {
            InitializeComponent();
        }
    }
}
