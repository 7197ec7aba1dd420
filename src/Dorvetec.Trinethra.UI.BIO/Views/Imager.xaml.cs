/*
 * Code-behind for an imaging screen. On load it hands itself to its ImagerVM as the IImageScreen,
 * so the view model can call FocusUserControl. Keyboard handlers make Space run the capture
 * button's command. Focus returns to that button when the control loads or the button becomes
 * enabled again. Thumbnail clicks, laterality button text and the imaging-mode choice are written
 * straight into the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorvetec.Trinethra.UI.BIO.ViewModels;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.UI.BIO.UserControls;
using Dorvetec.Trinethra.VM.ViewModels.Imaging;

namespace Dorvetec.Trinethra.UI.BIO.Views
{
    /// <summary>
    /// Interaction logic for Imager.xaml
    /// </summary>
    public partial class Imager : UserControl, IImageScreen
    {
        public Imager()
        {
            // Loaded is attached before InitializeComponent. By the time Loaded fires, DataContext
            // must be an ImagerVM, or the cast yields null and the assignment throws.
            Loaded += MainWindow_Loaded;

            InitializeComponent();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ImagerVM).IImageScreenView = this;

        }

        private void Imager_KeyDown(object sender, KeyEventArgs e)
        {
            ApplyPreviewKeyDownCommands(e);
        }

        private void ApplyPreviewKeyDownCommands(KeyEventArgs e)
        {
            // Space runs the capture command with an empty string argument. L and R stay unhandled
            // and keep routing. Return and every other key are marked handled, so they stop here.
            switch (e.Key)
            {
                case Key.Space:
                    capture.Command.Execute("");
                    e.Handled = true;
                    break;
                case Key.Return:
                    e.Handled = true;
                    break;
                case Key.L:
                    
                    e.Handled = false;
                    break;
                case Key.R:
                    e.Handled = false; 
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            capture.Focus();
        }

        private void Imager_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
       
                    break;
                default:
                    break;
            }
        }

        private void Imager_previewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Space handled in this tunnelling handler keeps the bubbling KeyDown for the
            // same press from reaching handlers that skip handled events.
            if (e.Key == Key.Space )
            {
                capture.Command.Execute("");
                e.Handled = true;
            }
        }

        private void capture_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is taken only when the button is enabled, since a disabled element cannot
            // receive focus.
            if (capture.IsEnabled)
            {
                capture.Focus();
            }
        }
        public void FocusUserControl()
        {
            // Capture is focused first and Latrality last, so Latrality ends up holding focus.
            capture.Focus();
            Latrality.Focus();
        }

        private void ThumbnailList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
                // SelectedItem is null when nothing is selected or the sender is not a ListView. A
                // non-null item is cast to Thumbnail.
                object item = (sender as ListView)?.SelectedItem;
                if(item != null)
                {
                    (this.DataContext as ImagerVM).SelectedImage = (Thumbnail)item;
                }
        }

        /// <summary>
        /// The clicked button's content text becomes the popup laterality value.
        /// </summary>
        private void PopupLaterality_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ImagerVM).PopupLaterality = (sender as Button).Content.ToString();
        }

        /// <summary>
        /// Only the ffa button selects FA. Any other sender selects STANDARD.
        /// </summary>
        private void ImagingMode_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ImagerVM).PreSet = sender == ffa ? CustomPreSet.FA : CustomPreSet.STANDARD;
        }
    }
}
