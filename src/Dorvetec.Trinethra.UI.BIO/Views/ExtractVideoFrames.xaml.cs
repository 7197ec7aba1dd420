/*
 * Code-behind for a video-frame extraction view that forces a garbage collection when the control
 * is unloaded, keeps the selected image scrolled into view and focused, and stops arrow keys from
 * reaching a dropdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorvetec.Trinethra.Loging;
using System.Windows.Threading;
using Dorvetec.Trinethra.UI.BIO.ViewModels;
namespace Dorvetec.Trinethra.UI.BIO.Views
{
    /// <summary>
    /// Interaction logic for ExtractVideoFrames.xaml
    /// </summary>
    public partial class ExtractVideoFrames : UserControl
    {
        public ExtractVideoFrames()
        {
            InitializeComponent();
            Unloaded += MainWindow_Unloaded;
        }
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            GC.Collect();
        }
        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Action focusMainWindow = () =>
                {
                    images.ScrollIntoView(images.SelectedItem);
                    int i = images.SelectedIndex;
                    if (i != -1)
                    {
                        // ContainerFromIndex gives null if the container is not yet generated or
                        // is virtualized away, and then focus is skipped.
                        if (!(images.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem container)) return;
                        container.Focus();
                    }
                };
                // The focus step is queued at Background priority so it runs after layout, when
                // the selected item's container should exist.
                Dispatcher?.BeginInvoke(DispatcherPriority.Background, focusMainWindow);
            }
            catch (Exception lException)
            {
                Logger.LogError(@"Error while selecting an image", lException);
            }
        }

        private void ffaVideoDropdown_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down is swallowed only while the key is down, but Up, Left and Right are swallowed
            // on every event, whatever IsDown is.
            if ((e.IsDown)&&(e.Key ==  Key.Down) || ((e.Key == Key.Up) || (e.Key == Key.Left) || (e.Key== Key.Right)))
            {
                e.Handled = true;
            }
        }
    }
}
