using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Imaging settings tab (Imaging).
    /// </summary>
    public partial class ImagingView : UserControl
    {
        public ImagingView()
        {
            InitializeComponent();
        }
    }
}
