using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.ImageTools.ImageToolsPopup
{
    /// <summary>
    /// Interaction logic for StitchedImagePopup.xaml
    /// </summary>
    public partial class StitchedImagePopup : UserControl, IMosaicPopupAnnotator
    {
        string _selectedTool;
        /// <summary>
        /// Constructor
        /// </summary>
        public StitchedImagePopup()
        {
            InitializeComponent();
            // The annotator is registered on Loaded rather than here, because DataContext is
            // normally assigned or inherited only after construction.
            this.Loaded += MainWindow_Loaded;
            this.Unloaded += MainWindow_Unloaded;
        }


        /// <summary>
        /// MainWindow Unloaded Event
        /// </summary>
        /// <param name="sender">MainWindow Object</param>
        /// <param name="e">RoutedEventArgs Object</param>
        void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops the binding to the view model when the popup leaves the visual tree.
            this.DataContext = null;
            GC.Collect();
        }

        /// <summary>
        /// MainWindow Loaded Event
        /// </summary>
        /// <param name="sender">MainWindow Object</param>
        /// <param name="e">RoutedEventArgs Object</param>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // With no DataContext set, nothing is registered.
            if(this.DataContext != null)
            {
                MosaicVM mosaicVM = this.DataContext as MosaicVM;
                // Registers this control with the view model as its annotator, so the view model
                // can drive zoom, reset and tool selection through IMosaicPopupAnnotator.
                mosaicVM.MosaicAnnotator = this;
            }
        }

        /// <summary>
        /// Method to reset the image view.
        /// </summary>
        public void ResetImageView()
        {
            imagepane.Reset();
        }

        /// <summary>
        /// Method to select tools.
        /// </summary>
        /// <param name="selection">tool name</param>
        public void SelectionTool(string selection)
        {
            _selectedTool = selection;
            imagepane.SelectedTool(selection);
        }

        /// <summary>
        /// Method to zoom in.
        /// </summary>
        public void ZoomIn()
        {
            imagepane.ZoomIn();
        }

        /// <summary>
        /// Method to zoom out.
        /// </summary>
        public void ZoomOut()
        {
            imagepane.ZoomOut();
        }
    }
}
