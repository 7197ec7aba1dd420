/*
 * Code-behind for a report preview control that only loads its layout.
 */
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.Views.Reports
{
    public partial class ReportPreview : UserControl
    {
        public ReportPreview()
        {
            InitializeComponent();
        }
    }
}
