using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dorvetec.Trinethra.UI.ImageTools.Views;
using Dorvetec.Trinethra.Data;

namespace Dorvetec.Trinethra.UI.ImageTools.ViewModels
{
    /// <summary>
    /// Interface containing methods for glaucoma analyzer
    /// </summary>
    public interface IGlaucomaAnalyser
    {
        /// <summary>
        /// Zoom into the opthalmoscopic disc image
        /// </summary>
        void ZoomIn();

        /// <summary>
        /// Zoom out of the opthalmoscopic disc image
        /// </summary>
        void ZoomOut();

        /// <summary>
        /// Reset the opthalmoscopic disc image
        /// </summary>
        void Reset();

        /// <summary>
        /// Select a tool to annotate
        /// </summary>
        /// <param name="tool">tool name</param>
        void SelectTool(string tool);

        /// <summary>
        /// Get the disc points
        /// </summary>
        /// <returns>list of points</returns>
        List<Point> GetDiscPoint();

        /// <summary>
        /// Get the cup points
        /// </summary>
        /// <returns>list of points</returns>
        List<Point> GetCupPoints();

        /// <summary>
        /// Get the image with the disc and cup annotations
        /// </summary>
        /// <returns>image</returns>
        byte[] DiscCupImage();

        /// <summary>
        /// Auto annotate the disc 
        /// </summary>
        /// <param name="discList">list of disc points</param>
        void AutoDiscPoints(List<Point> discList);

        /// <summary>
        /// Auto annotate the cup
        /// </summary>
        /// <param name="cupList">list of cup points</param>
        void AutoCupPoints(List<Point> cupList);

        /// <summary>
        /// Remove all annotated points
        /// </summary>
        void ClearAllCanvasChildren();

        /// <summary>
        /// Saving annotations
        /// </summary>
        /// <param name="img"></param>
        void SaveAnnotations(ImageDetails img);

        /// <summary>
        /// Create disc and cup mesh
        /// </summary>
        /// <param name="ODImage"></param>
        /// <param name="DepthMap"></param>
        void CreateMesh(System.Drawing.Bitmap ODImage, System.Drawing.Bitmap DepthMap);

        /// <summary>
        /// Rotate 
        /// </summary>
        /// <param name="rotation">Type of Rotation</param>
        void Rotate(Views.GlaucomaAnalyser.RoatationType rotation);

        /// <summary>
        /// Get canvas x value from image pixel value
        /// </summary>
        /// <param name="X">Image pixel value</param>
        /// <returns>canvas x value</returns>
        int GetCanvasX(int X);

        /// <summary>
        /// Get canvas y value from image pixel value
        /// </summary>
        /// <param name="Y">Image pixel value</param>
        /// <returns>canvas y value</returns>
        int GetCanvasY(int Y);

    }
}
