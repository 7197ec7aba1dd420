using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Home page (Home): the entries of the program.
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
