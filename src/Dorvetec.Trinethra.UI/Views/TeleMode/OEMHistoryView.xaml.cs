/*
 * Code-behind for an image history list that scrolls the selected image into view and moves
 * keyboard focus onto its item whenever the selection changes. That work is queued on the
 * dispatcher at background priority, so it runs after the list has handled the new selection.
 */
using Dorvetec.Trinethra.Loging;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dorvetec.Trinethra.UI.Views.TeleMode
{
    /// <summary>
    /// Interaction logic for OemImageHistoryView.xaml
    /// </summary>
    public partial class OemImageHistoryView : UserControl
    {


        public OemImageHistoryView()
        {
            try
            {
                InitializeComponent();

            }
            catch (Exception)
            {
            }
        }

        #region Event Handlers

        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Action action = () =>
                {
                    images.ScrollIntoView(images.SelectedItem);
                    var index = images.SelectedIndex;
                    // SelectedIndex is -1 when nothing is selected, so focus is skipped.
                    if (index != -1)
                    {
                        var lbi = images.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                        // ContainerFromIndex returns null while no item container has been
                        // generated for that index.
                        if (lbi == null)
                            return;
                        lbi.Focus();
                    }
                };
                Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception ex)
            {
                // Only errors raised while queuing are caught here, not errors raised later when
                // the action runs.
                Logger.LogError("Error changing image selection", ex);
            }
        }

        #endregion
    }
}
