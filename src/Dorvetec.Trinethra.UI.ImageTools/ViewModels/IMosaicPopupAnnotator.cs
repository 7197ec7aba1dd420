namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface containing methods for Mosaic annotator
    /// </summary>
    public interface IMosaicPopupAnnotator
    {
        /// <summary>
        /// Method to zoom out
        /// </summary>
        void ZoomOut();

        /// <summary>
        /// Method to zoom in
        /// </summary>
        void ZoomIn();

        /// <summary>
        /// Method to reset the image
        /// </summary>
        void ResetImageView();

        /// <summary>
        /// Method to select tools
        /// </summary>
        /// <param name="selection"></param>
        void SelectionTool(string selection);
    }
}
