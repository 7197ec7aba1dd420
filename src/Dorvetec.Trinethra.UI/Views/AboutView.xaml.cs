using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// About tab (About): product, versions, licence and its features.
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
