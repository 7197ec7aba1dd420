/*
 * Lets the user mark two points on a displayed image with the "draw" tool, joining them with a
 * blue line once both exist. It also converts those points between on-screen canvas coordinates
 * and capture-resolution pixels in both directions. On load the control registers itself as the
 * view model's annotator, and zoom and reset calls pass straight to imagepane. SaveAnnotations
 * renders parentGrid, resizes it to the capture size and writes it under an Annotations folder,
 * named by image id.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using Dorvetec.Trinethra.Util;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Dorvetec.Trinethra.Resources;
using System.Windows.Interactivity;
using Path = System.Windows.Shapes.Path;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Interaction logic for TearMinicusAnalyser.xaml
    /// </summary>
    #region
    public partial class TearMinicusAnalyser : UserControl, IAnnotation
    {
        private string selectedTool;

        /// <summary>
        /// Canvas coordinates of the placed points, in click order. DrawPoint caps it at two, and
        /// ClearPoints empties it together with the canvas.
        /// </summary>
        private List<Point> tmPoints = new List<Point>();

        public TearMinicusAnalyser()
        {
            Loaded += MainWindow_Loaded;
            InitializeComponent();
            this.Unloaded += TearMinicusAnalyser_Unloaded;
        }

        private void TearMinicusAnalyser_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dropping the DataContext on unload detaches the view model from this control before
            // a collection is forced.
            DataContext = null;
            GC.Collect();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not a TearMinicusAnalyserVM, no annotator is registered and
            // the view model cannot call back into this control.
            var vm = DataContext as TearMinicusAnalyserVM;
            if (vm != null)
            {
                vm.annotator = this;
            }
        }
        #region "--------------------------------------- Control Functions ----------------------------------------"
        public void Reset()
        {
            imagepane.Reset();
        }

        public void ZoomIn()
        {
            imagepane.ZoomIn();
        }

        public void ZoomOut()
        {
            imagepane.ZoomOut();
        }
        public void ClearAllCanvasChildren()
        {
        }

        public void SaveAs()
        {
        }

        /// <summary>
        /// A null or empty selection keeps the previous tool. The stored name decides whether mouse
        /// presses on the canvas add points.
        /// </summary>
        public void SelectTool(string selection)
        {
            try
            {
                if (!string.IsNullOrEmpty(selection))
                {
                    selectedTool = selection;
                    imagepane.SelectedTool(selection);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, ex);
            }
        }
        #endregion

        #region "----------------------------------- Events Handlers----------------------------------------------------"
        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The work is queued at Background priority so that the selected item's container
                // can exist after scrolling. It stops quietly when nothing is selected or no
                // container has been generated.
                Action action = delegate
                {
                    images.ScrollIntoView(images.SelectedItem);
                    int itemIndex = images.SelectedIndex;
                    if (itemIndex == -1)
                    {
                        return;
                    }
                    ListBoxItem item = images.ItemContainerGenerator.ContainerFromIndex(itemIndex) as ListBoxItem;
                    if (item == null)
                    {
                        return;
                    }
                    item.Focus();
                };
                Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while selecting an image", ex);
            }

        }
        private void Canvas1_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the "draw" tool reacts, and only a left-button press adds a point.
                if (selectedTool == "draw")
                {
                    Point leftClickPosition = e.GetPosition(ImageCanvas);
                    if (e.ChangedButton == MouseButton.Right && e.ButtonState == MouseButtonState.Pressed)
                    {
                        Point rightClickPosition = e.GetPosition(ImageCanvas);
                    }
                    else if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                    {
                        DrawPoint(leftClickPosition);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The first two calls each add a dot and record the point, and the second also draws a
        /// 2-unit blue line from the first point to the new one. Any later call only shows an alert
        /// and changes nothing until ClearPoints runs.
        /// </summary>
        private void DrawPoint(Point point)
        {
            if (tmPoints.Count < 2)
            {
                ImageCanvas.Children.Add(GetCornerEllipse(point));
                tmPoints.Add(point);
                if (tmPoints.Count == 2)
                {
                    Line l1 = new Line();

                    l1.X1 = tmPoints[0].X;
                    l1.Y1 = tmPoints[0].Y;

                    l1.X2 = point.X;
                    l1.Y2 = point.Y;

                    SolidColorBrush _brush = new SolidColorBrush();
                    _brush.Color = Colors.Blue;

                    l1.StrokeThickness = 2;
                    l1.Stroke = _brush;

                    ImageCanvas.Children.Add(l1);
                }
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("NOTIFICATION_MAXIMUM_DOTS_TEAR_MENISCUS"), string.Empty);
            }
        }

        public void ClearPoints()
        {
            // This removes every child of ImageCanvas, not only the dots and the line.
            ImageCanvas.Children.Clear();
            tmPoints.Clear();
        }

        /// <summary>
        /// Builds a blue filled circle of radius 4 (8 units across) centred on the point. RadiusY
        /// is copied from RadiusX to keep it round.
        /// </summary>
        private Path GetCornerEllipse(Point point)
        {
            var _brush = Brushes.Blue;
            EllipseGeometry myEllipseGeometry = new EllipseGeometry
            {
                Center = point,
                RadiusX = 4
            };
            myEllipseGeometry.RadiusY = myEllipseGeometry.RadiusX;
            return new Path
            {
                Data = myEllipseGeometry,
                Fill = _brush
            };
        }
        /// <summary>
        /// Scales each canvas point by capture size over displayed image size and rounds it to an
        /// integer. For example, x = 200 on a 400-wide image with a capture width of 1600 gives 200
        /// × 1600 / 400 = 800. With no points it returns an empty list.
        /// </summary>
        public List<Point> GetTearMeniscusPoints()
        {
            List<Point> destPoints = new List<Point>();
            if (tmPoints != null && tmPoints.Count > 0)
            {
                foreach (Point p in tmPoints)
                {
                    destPoints.Add(new Point((Convert.ToInt32((p.X * ImageBuffers.CaptureWidth) / capturedimage.ActualWidth)), (Convert.ToInt32((p.Y * ImageBuffers.CaptureHeight) / capturedimage.ActualHeight))));
                }
            }
            return destPoints;
        }
        /// <summary>
        /// This is the inverse of GetTearMeniscusPoints: 800 × (400 / 1600) = 200. Each point is
        /// rounded before it is drawn and stored. Points are appended without the two-point cap,
        /// and the line appears only at the moment tmPoints reaches exactly two, so the result
        /// depends on tmPoints being empty beforehand.
        /// </summary>
        public void DrawLine(List<Point> Linepoint)
        {
            foreach (Point p in Linepoint)
            {
                int Px = Convert.ToInt32(p.X * (capturedimage.ActualWidth / ImageBuffers.CaptureWidth));
                int Py = Convert.ToInt32(p.Y * (capturedimage.ActualHeight / ImageBuffers.CaptureHeight));
                ImageCanvas.Children.Add(GetCornerEllipse(new Point(Px, Py)));
                tmPoints.Add(new Point(Px, Py));
                if (tmPoints.Count == 2)
                {

                    Line l1 = new Line();
                    l1.X1 = tmPoints[0].X;
                    l1.Y1 = tmPoints[0].Y;
                    l1.X2 = tmPoints[1].X;
                    l1.Y2 = tmPoints[1].Y;

                    SolidColorBrush _brush = new SolidColorBrush();
                    _brush.Color = Colors.Blue;
                    l1.StrokeThickness = 2;
                    l1.Stroke = _brush;

                    ImageCanvas.Children.Add(l1);
                }
            }
        }
        #endregion

        public void SaveAnnotations(ImageDetails img)
        {
            try
            {
                // Images that have not been edited are skipped.
                if (img.IsEdited)
                {
                    // The whole parentGrid (image plus overlay) is rendered and resized to the
                    // capture resolution, so the saved file matches the capture pixel size rather
                    // than the on-screen size.
                    System.Drawing.Bitmap bitmap = ReSizeImage.Resize(ImageUtil.BitmapImage2Bitmap(
                    RenderVisualService.RenderToPNGImageSource(parentGrid)),
                    ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                    // The existence check and creation use an absolute path under the current
                    // directory, while the file operations below use relative paths that resolve
                    // against that same directory.
                    if (!Directory.Exists(Environment.CurrentDirectory + "\\Annotations"))
                    {
                        Directory.CreateDirectory(Environment.CurrentDirectory + "\\Annotations");
                    }
                    if (File.Exists($"Annotations\\{img.ImageId}.jpeg"))
                    {
                        File.Delete($"Annotations\\{img.ImageId}.jpeg");
                    }
                    // The resized bitmap is redrawn onto a new bitmap of equal size, and the
                    // original is disposed before the copy is saved.
                    using (System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height))
                    using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(newImage))
                    {
                        gr.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, newImage.Width, newImage.Height), 0, 0, bitmap.Width, bitmap.Height, System.Drawing.GraphicsUnit.Pixel);
                        bitmap.Dispose();
                        bitmap = newImage;

                        bitmap.Save("Annotations\\" + img.ImageId.ToString() + ".jpeg");
                        bitmap.Dispose();
                    }
                }
            }
            catch (Exception excep)
            {
                // Any failure is logged and swallowed, so callers get no signal that the file was
                // not written.
                Logger.LogError("TMA Error : While saving Image",excep);
            }
        }
    }
    #endregion
}
