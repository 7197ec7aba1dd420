using System.Windows;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface containing methods for lesion marker
    /// </summary>
    public interface ILesionMarker
    {
        /// <summary>
        /// Zoom into the lesion marker image
        /// </summary>
        void ZoomIn();

        /// <summary>
        /// Zoom out of the lesion marker image
        /// </summary>
        void ZoomOut();

        /// <summary>
        /// Reset the lesion marker image
        /// </summary>
        void Reset();

        /// <summary>
        /// Select a tool to annotate
        /// </summary>
        /// <param name="tool">tool name</param>
        void SelectTool(string tool);

        /// <summary>
        /// Get the current mouse location
        /// </summary>
        /// <returns>Mouse position</returns>
        Point GetMousePosition();

        /// <summary>
        /// Get the delete lesion position
        /// </summary>
        /// <returns>delete lesion position</returns>
        Point GetDeleteLesionPosition();

        /// <summary>
        /// Get actual size of image in pixels
        /// </summary>
        /// <returns>image actual size</returns>
        Point GetImageActualSize();
    }
}
