/*
 * Declares, without implementing, the calls a view model can make on an annotation view: zooming
 * and resetting, picking a tool, reading and redrawing annotations, and exporting the edited
 * image.
 */
using System.Collections.Generic;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public interface IAnnotation
    {
        void ZoomOut();
        void ZoomIn();
        void ShowOriginalImage();
        void Reset();
        void ResetImageView();
        void ClearAllCanvasChildren();
        void SelectionTool(string selection);
        /// <summary>
        /// Each Get method returns the element type that the matching Draw method accepts, so saved
        /// annotations can be passed back unchanged.
        /// </summary>
        List<TextAnnotationElements> GetTextDetails();
        List<EllipseAnnotationElements> GetEllipseDetails();
        List<ArrowAnnotationElements> GetArrowDetails();
        void DrawTextBoxes(List<TextAnnotationElements> TextBoxValues);
        void DrawEllipses(List<EllipseAnnotationElements> EllipseValues);
        void DrawArrows(List<ArrowAnnotationElements> ArrowValues);
        void ClearAllAnnotations();
        bool IsAnnotationSelected();
        void DeleteSelectedAnnotation();
        void FocusPopupText(bool value);
        void SetPanSelect();
        void SetBusyIndicator(bool value);
        void SaveAs(string imgResolution, string location);
        void MagnifierZoomFactor(double factor);
        void ClearAdorner();
        System.Drawing.Bitmap GetEditedImage(string imgResolution);
        /// <summary>
        /// The action name and data are untyped, so each implementation decides how to read them.
        /// </summary>
        void PerformAction(string whatAction, object data);
        object[] GetVideoFrame();
    }
}
