using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Mosaic page (MosaicVM): images of the chosen kind to mark and stitch, and the montages made; a click on a
    /// montage opens it in the stitched image popup, a right click on an image enlarges it.
    /// </summary>
    public partial class MosaicView : UserControl
    {
        public MosaicView()
        {
            InitializeComponent();
            Unloaded += MosaicView_Unloaded;
        }

        private void MosaicView_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContext = null;
            GC.Collect();
        }

        private void Image_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as FrameworkElement)?.DataContext as ImageDetails;
            if (item != null)
            {
                (DataContext as MosaicVM).EnlargeImage(item);
            }
        }
    }
}
