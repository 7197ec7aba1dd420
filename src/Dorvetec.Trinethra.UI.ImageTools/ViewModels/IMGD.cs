using System.Collections.Generic;
using System.Windows;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface containing the methods for Meibomian Gland Dropout annotator
    /// </summary>
    public interface IMGD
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
        void SelectTool(string tool);

        /// <summary>
        /// implements annotator's method to get eye lid points
        /// </summary>
        /// <returns></returns>
        List<Point> GetEyeLidPoints();

        /// <summary>
        /// implements annotator's method to get the gland points
        /// </summary>
        /// <returns></returns>
        List<Point> GetGlandPoints();

        /// <summary>
        /// implements annotator's method to adjust the auto computed eyelids points that's been replaced
        /// </summary>
        /// <param name="autoEyeLidPoints"></param>
        void AutoEyeLidPoints(List<Point> autoEyeLidPoints);

        /// <summary>
        /// implements annotator's method to adjust the auto computed gland points that's been replaced
        /// </summary>
        /// <param name="autoGlandPoints"></param>
        void AutoGlandPoints(List<Point> autoGlandPoints);

        /// <summary>
        /// Save the annotations in image
        /// </summary>
        /// <param name="img"></param>
        void SaveAnnotations(ImageDetails img);        
    }
}
