using System.Windows;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface containing methods for compare tool
    /// </summary>
    public interface ICompareImages
    {
        /// <summary>
        /// Zoom into the left pane image
        /// </summary>
        void LeftPanelZoomIn();

        /// <summary>
        /// Zoom out of the left pane image
        /// </summary>
        void LeftPanelZoomOut();

        /// <summary>
        /// Reset the left pane image
        /// </summary>
        void LeftPaneReset();

        /// <summary>
        /// Zoom into the right pane image
        /// </summary>
        void RightPanelZoomIn();

        /// <summary>
        /// Zoom out of the right pane image
        /// </summary>
        void RightPanelZoomOut();

        /// <summary>
        /// Reset the right pane image
        /// </summary>
        void RightPaneReset();
    }
}
