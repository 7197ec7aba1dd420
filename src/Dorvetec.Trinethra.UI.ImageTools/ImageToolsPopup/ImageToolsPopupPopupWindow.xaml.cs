/*
 * Shows a pop-up window owned by the application's main window and kept out of the taskbar. The
 * two-argument constructor stores the view model as DataContext and remembers a page key. When the
 * window loads, the key "stitchedFrame" puts a StitchedImagePopup, bound to the same view model
 * read as MosaicVM, into the data content host.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.UI.ImageTools.ImageToolsPopup
{
    /// <summary>
    /// Interaction logic for PopupWindowTools.xaml
    /// </summary>
    public partial class PopupWindowTools : Window
    {
        private string content;

        /// <summary>
        /// Constructor
        /// </summary>
        public PopupWindowTools()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            this.Loaded += this_Loaded;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vm">popup view model</param>
        /// <param name="page">page type</param>
        public PopupWindowTools(BaseViewModel vm, string page) : this()
        {
            this.DataContext = vm;
            // The page key is only read once the window loads, in this_Loaded.
            content = page;
        }

        /// <summary>
        /// Window loaded
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other page key leaves the content host as it is.
            if (content == "stitchedFrame")
            {
                var stitchedImagePopup = new StitchedImagePopup();
                stitchedImagePopup.DataContext = DataContext as MosaicVM;
                data.Content = stitchedImagePopup;
            }
        }
    }
}
