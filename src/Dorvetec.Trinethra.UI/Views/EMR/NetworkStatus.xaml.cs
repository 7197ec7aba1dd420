using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorvetec.Trinethra.UI.Views.EMR
{
    /// <summary>
    /// Interaction logic for NetworkStatus.xaml
    /// </summary>
    public partial class NetworkStatus : UserControl
    {
        public NetworkStatus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles clicks on the status button/expander.  
        /// </summary>
        private void ShowHideDicomDetails(object sender, RoutedEventArgs e)
        {
            // Look at sender's context,
            // Identify the DataGridRow that was clicked.
            for (Visual v = sender as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual)
            {
                // When the sender's parent is a DataGridRow...
                if (v is DataGridRow)
                {
                    // Get the row
                    DataGridRow dgRow = (DataGridRow)v;
                    // Show/hide the row details by setting 
                    // the DetailsVisibility property.
                    dgRow.DetailsVisibility = (dgRow.DetailsVisibility == Visibility.Visible
                    ? Visibility.Collapsed :
                    Visibility.Visible);
                    // Stop at the nearest DataGridRow so an enclosing grid's row is not toggled
                    // too. With no row above the sender, nothing changes.
                    return;

                }
            }
        }
    }
}
