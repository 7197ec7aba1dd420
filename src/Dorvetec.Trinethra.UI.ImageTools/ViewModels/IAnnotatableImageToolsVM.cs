using Dorvetec.Trinethra.Data;
using System.Collections.Generic;
using System.Windows;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface containing all the methods for annotators
    /// </summary>
    public interface IAnnotation
    {
        /// <summary>
        /// implements annotator's zoom out
        /// </summary>
        void ZoomOut();

        /// <summary>
        /// implements annotator's zoom in
        /// </summary>
        void ZoomIn();

        /// <summary>
        /// implements annotator's reset
        /// </summary>
        void Reset();

        /// <summary>
        /// implements annotator's clear all canvas children
        /// </summary>
        void ClearAllCanvasChildren();

        /// <summary>
        /// implements annotator's select tool
        /// </summary>
        void SelectTool(string selection);

        /// <summary>
        /// implements annotator's save operation page
        /// </summary>
        void SaveAs();

        /// <summary>
        /// implements annotator's clearing of points
        /// </summary>
        void ClearPoints();

        /// <summary>
        /// implements annotator's getting the meniscus points drawed
        /// </summary>
        /// <returns></returns>
        List<Point> GetTearMeniscusPoints();

        /// <summary>
        /// implements annotator's method to adjust the auto computed points that's been replaced
        /// </summary>
        /// <param name="point"></param>
        void DrawLine(List<Point> point);

        /// <summary>
        /// Saving annotations
        /// </summary>
        /// <param name="img"></param>
        void SaveAnnotations(ImageDetails img);
    }
}
