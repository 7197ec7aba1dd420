/*
 * Whenever the selection changes, brings the selected entry of the images list into view and gives
 * it keyboard focus, doing the work later on the dispatcher.
 */
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Size = System.Windows.Size;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Interaction logic for LipidLayerAnalyser.xaml
    /// </summary>
    public partial class LipidLayerAnalyser : UserControl
    {
        public LipidLayerAnalyser()
        {
            InitializeComponent();
        }

        private void videos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Deferred at Background priority so it runs after the selection has been
                // processed. A null container, meaning none has been generated for that index,
                // ends the action without focusing anything.
                Action action = () =>
                {
                    images.ScrollIntoView(images.SelectedItem);
                    var selectedIndex = images.SelectedIndex;
                    if (selectedIndex != -1)
                    {
                        var listBoxItem = images.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListBoxItem;
                        if (listBoxItem == null) return;
                        listBoxItem.Focus();
                    }
                };
                Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception exc)
            {
                Logger.LogError("Error while selecting an image", exc);
            }
        }
    }
}
