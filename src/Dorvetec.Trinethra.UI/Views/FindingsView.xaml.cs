/*
 * Code-behind for the findings view, which opens the file of a clicked report entry through the
 * operating system.
 */
using Dorvetec.Trinethra.VM.ViewModels.EMR;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Dorvetec.Trinethra.Data;


namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Interaction logic for FindingsView.xaml
    /// </summary>
    public partial class FindingsView : UserControl
    {
        VM.ViewModels.EMR.Details SPVM;
        public FindingsView()
        {
            InitializeComponent();
            SPVM = this.DataContext as VM.ViewModels.EMR.Details;
        }
        private void EventSetter_OnHandler(object sender, RoutedEventArgs e)
        {
            // Sender must be a TextBlock tagged with a ReportListModel; otherwise a null reaches
            // the next lines and they throw.
            var rpldetails = (sender as TextBlock).Tag as ReportListModel;
            Process.Start(rpldetails.Report_Path);
        }


    }



}
