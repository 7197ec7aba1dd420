/*
 * Code-behind for the import worklist view; it only loads its XAML layout and adds no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Interaction logic for ImportWorklist.xaml
    /// </summary>
    public partial class ImportWorklist : UserControl
    {
        public ImportWorklist()
        {
            InitializeComponent();
        }
    }
}
