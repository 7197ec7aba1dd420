using System.Windows;
using System.Windows.Controls;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.UI.BIO.ViewModels;

namespace Dorvetec.Trinethra.UI.BIO.UserControls
{
    /// <summary>
    /// Guidance shown before live imaging in a mode: the application resource of the given key (else its localized
    /// text); OK runs the imager's GuidanceCommand, which closes it.
    /// </summary>
    public partial class StaticGuidancePopup : Window
    {
        public StaticGuidancePopup(ImagerVM imager, string resourceKey)
        {
            InitializeComponent();
            DataContext = imager;
            Guidance.Content = Application.Current.TryFindResource(resourceKey) ?? new TextBlock { Text = Localizer.GetText(resourceKey), TextWrapping = TextWrapping.Wrap };
        }
    }
}
