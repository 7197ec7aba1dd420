using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface for Opacity Finder Tools
    /// </summary>
    public interface IOpacityDetection
    {
        /// <summary>
        /// Method for Mouse Down Event
        /// </summary>
        /// <param name="obj"> mouse down event arg</param>
        void MouseDownEvent(object obj);
        /// <summary>
        /// Method for Mouse Leave Event
        /// </summary>
        /// <param name="obj"> mouse leave event arg</param>
        void MouseLeaveEvent(object obj);
        /// <summary>
        /// Method for Mouse Move Event
        /// </summary>
        /// <param name="obj"> mouse move event arg</param>
        void MouseMoveEvent(object obj);
        /// <summary>
        /// Method for Delete Pupil Event
        /// </summary>
        void DeletePupilEvent();

        /// <summary>
        /// Method to create image
        /// </summary>
        /// <param name="pupilROI"> location and size of the pupil</param>
        void CreateImage(PupilInformation pupilROI);
        /// <summary>
        /// Method to create pupil
        /// </summary>
        void CreatePupil();
        /// <summary>
        /// Method to detect the circle value
        /// </summary>
        /// <returns>return the pupil value</returns>
        PupilInformation CircleValue();
        /// <summary>
        /// Method to Zoom In
        /// </summary>
        void ZoomIn();
        /// <summary>
        /// Method to Zoom Out
        /// </summary>
        void ZoomOut();
        /// <summary>
        /// Method to Reset
        /// </summary>
        void Reset();
        /// <summary>
        /// Method to Select the tool
        /// </summary>
        /// <param name="tool"></param>
        void SelectTool(string tool);
        /// <summary>
        /// Method to Save annotations
        /// </summary>
        /// <param name="img"></param>
        void SaveAnnotations(ImageDetails img);
    }
}
