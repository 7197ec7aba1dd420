/*
 * Gives its CompareImagesVM view model a handle to itself when loaded, so the model can zoom and
 * reset the left and right image panels through these methods. On unload it drops the data context
 * and forces a collection.
 */
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    public partial class CompareImages : UserControl,ICompareImages
    {
        public CompareImages()
        {
            InitializeComponent();
            Loaded += CompareImages_Loaded;
            Unloaded += CompareImages_Unloaded;
        }

        private void CompareImages_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other data context type leaves the view unregistered, so the model cannot drive
            // the panels.
            var vm = DataContext as CompareImagesVM;
            if (vm != null)
                vm.Icompareimages = this;
        }
        private void CompareImages_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContext = null;
            GC.Collect();
        }

        public void LeftPanelZoomIn() => leftpanel.ZoomIn();
        public void LeftPanelZoomOut() => leftpanel.ZoomOut();
        public void LeftPaneReset() => leftpanel.Reset();
        public void RightPanelZoomIn() => rightpanel.ZoomIn();
        public void RightPanelZoomOut() => rightpanel.ZoomOut();
        public void RightPaneReset() => rightpanel.Reset();
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, Down is handled only while pressed, but Up,
        /// Left and Right on any preview key event.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e) => e.Handled |= e.IsDown && e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right;

    }
}
