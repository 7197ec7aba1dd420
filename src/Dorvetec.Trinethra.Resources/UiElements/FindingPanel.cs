using System.Windows;
using System.Windows.Controls;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// A panel of free-text findings on the review screen (OS, OD, recommendations).
    /// </summary>
    public class FindingPanel : UserControl
    {
        public FindingPanel()
        {
            Content = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 60,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
        }
    }
}
