/*
 * Code-behind for an image list view. Releasing the right mouse button over the list asks the
 * UploadImages view model to enlarge the selected image, and arrow keys on the image type control
 * are swallowed. On unload the view model is detached and a collection is forced.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Interaction logic for UploadImages.xaml
    /// </summary>
    public partial class UploadImages : UserControl
    {
        public UploadImages()
        {
            InitializeComponent();
            this.Unloaded += UploadImages_Unloaded;
        }

        private void UploadImages_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContext = null;
            GC.Collect();
        }

        private void images_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This does nothing when no item is selected, and it casts the selection to
            // ImageDetails.
            if (e.RightButton == MouseButtonState.Released)
            {
                object seletectedItem = images.SelectedItem;
                if (seletectedItem != null)
                {
                    ImageDetails imageobject = (ImageDetails)seletectedItem;
                    (DataContext as ViewModels.UploadImages).EnlargeImage(imageobject);
                }
            }
        }

        private void imagetype_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Because && binds before ||, Down is blocked only when IsDown is true, while Up, Left
            // and Right are always marked handled.
            if (e.IsDown && e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
            }
        }
    }
}
