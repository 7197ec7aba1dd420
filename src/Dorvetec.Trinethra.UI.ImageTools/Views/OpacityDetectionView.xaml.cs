using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using Dorvetec.Trinethra.Util;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Opacity detection page (OpacityDetectionVM): the retro-illumination images, the pupil drawn as an ellipse
    /// over the image (in image pixels for the view model) and the tools.
    /// </summary>
    public partial class OpacityDetectionView : UserControl, IOpacityDetection
    {
        private Point drawStart;
        private bool drawing;

        public OpacityDetectionView()
        {
            Loaded += OpacityDetectionView_Loaded;
            InitializeComponent();
            // Zero size hides the ellipse until a pupil is drawn or loaded.
            SetEllipse(0, 0, 0, 0);
            Unloaded += OpacityDetectionView_Unloaded;
        }

        private void OpacityDetectionView_Loaded(object sender, RoutedEventArgs e)
        {
            var vmObject = DataContext as OpacityDetectionVM;
            if (vmObject != null)
                vmObject.OpacityDetectionAnnotator = this;
        }

        private void OpacityDetectionView_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContext = null;
            GC.Collect();
        }

        /// <summary>
        /// A PupilInformation argument redraws that stored pupil. Anything else starts a drag at
        /// the current mouse position.
        /// </summary>
        public void MouseDownEvent(object obj)
        {
            if (obj is PupilInformation pupil)
            {
                CreateImage(pupil);
                return;
            }
            drawStart = Mouse.GetPosition(pupilCanvas);
            drawing = true;
            SetEllipse(drawStart.X, drawStart.Y, 0, 0);
        }

        public void MouseMoveEvent(object obj)
        {
            if (!drawing)
            {
                return;
            }
            // If the button was released without a mouse-up reaching here, the drag ends on the
            // next move.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                drawing = false;
                return;
            }
            var p = Mouse.GetPosition(pupilCanvas);
            // Min and Abs keep the size positive whatever the drag direction. Example: start
            // (50,40) and cursor (20,70) give left 20, top 40, size 30 by 30.
            SetEllipse(Math.Min(p.X, drawStart.X), Math.Min(p.Y, drawStart.Y), Math.Abs(p.X - drawStart.X), Math.Abs(p.Y - drawStart.Y));
        }

        public void MouseLeaveEvent(object obj)
        {
            drawing = false;
        }

        public void DeletePupilEvent()
        {
            drawing = false;
            SetEllipse(0, 0, 0, 0);
        }

        public void CreateImage(PupilInformation pupilROI)
        {
            // The pupil is stored in capture pixels. It is skipped until the image has a size,
            // since the scale would otherwise be zero.
            if (pupilROI == null || capturedimage.ActualWidth <= 0 || capturedimage.ActualHeight <= 0)
            {
                return;
            }
            double sx = capturedimage.ActualWidth / ImageBuffers.CaptureWidth;
            double sy = capturedimage.ActualHeight / ImageBuffers.CaptureHeight;
            SetEllipse(pupilROI.PointXY.X * sx, pupilROI.PointXY.Y * sy, pupilROI.Width * sx, pupilROI.Height * sy);
        }

        public void CreatePupil()
        {
            drawing = false;
            SetEllipse(0, 0, 0, 0);
        }

        /// <summary>
        /// Inverse of CreateImage. Example: a capture 1920 wide shown at 960 gives sx 2, so canvas
        /// left 100 is stored as 200. Before layout an empty PupilInformation is returned.
        /// </summary>
        public PupilInformation CircleValue()
        {
            var pupil = new PupilInformation();
            if (capturedimage.ActualWidth > 0 && capturedimage.ActualHeight > 0)
            {
                double sx = ImageBuffers.CaptureWidth / capturedimage.ActualWidth;
                double sy = ImageBuffers.CaptureHeight / capturedimage.ActualHeight;
                pupil.PointXY = new Point(Math.Round(Canvas.GetLeft(pupilEllipse) * sx), Math.Round(Canvas.GetTop(pupilEllipse) * sy));
                pupil.Width = Convert.ToInt32(pupilEllipse.Width * sx);
                pupil.Height = Convert.ToInt32(pupilEllipse.Height * sy);
            }
            return pupil;
        }

        public void ZoomIn()
        {
            imagepane.ZoomIn();
        }

        public void ZoomOut()
        {
            imagepane.ZoomOut();
        }

        public void Reset()
        {
            imagepane.Reset();
        }

        public void SelectTool(string tool)
        {
            imagepane.SelectedTool(tool);
        }

        public void SaveAnnotations(ImageDetails img)
        {
            try
            {
                if (img.IsEdited)
                {
                    // CreateDirectory does nothing if the folder already exists, and Save
                    // overwrites any earlier file for this image.
                    Directory.CreateDirectory(Environment.CurrentDirectory + @"\Annotations");
                    using (var render = ReSizeImage.Resize(
                        ImageUtil.BitmapImage2Bitmap(RenderVisualService.RenderToPNGImageSource(parentGrid)),
                        ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight))
                    {
                        render.Save(@"Annotations\" + img.ImageId + ".jpeg", System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("OpacityDetection Error : While saving Image", ex);
            }
        }

        private void SetEllipse(double left, double top, double width, double height)
        {
            Canvas.SetLeft(pupilEllipse, left);
            Canvas.SetTop(pupilEllipse, top);
            pupilEllipse.Width = width;
            pupilEllipse.Height = height;
        }
    }
}
