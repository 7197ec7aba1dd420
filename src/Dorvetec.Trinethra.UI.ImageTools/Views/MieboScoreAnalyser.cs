/*
 * Lets the user outline an eyelid and a gland as polygons over a zoomable captured image and drag
 * their vertices. The outlines go to the view model in capture-pixel coordinates. Canvas mouse
 * events are routed by the tool string from SelectTool: the eyelid and gland tools build a
 * rubber-band polyline that a right-click closes into a polygon, and the edit tool hit-tests
 * polygons on hover and moves the vertex found. A gland can only be started inside an existing
 * eyelid outline, and vertex drags that would break that nesting are refused. Outlines can also be
 * loaded from capture-space points, and the annotated view can be flattened to an image file.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Size = System.Windows.Size;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Interaction logic for MieboScoreAnalyser.xaml
    /// </summary>
    public partial class MieboScoreAnalyser : UserControl, IMGD
    {
        /// <summary>
        /// Tool names compared against the string given to SelectTool. Any other value leaves the
        /// canvas mouse handlers doing nothing.
        /// </summary>
        private static readonly string eyelidmark = "eyelidmark";
        private static readonly string glandmark = "glandmark";
        private static readonly string edit = "edit";

        private string _selectedTool = null;
        /// <summary>
        /// Vertex lists of the two outlines in canvas coordinates. While an outline is being drawn,
        /// the list refers to its polyline's points, including the trailing point that follows the
        /// mouse.
        /// </summary>
        IList<Point> eyeLidPointList = new List<Point>();
        IList<Point> glandPointList = new List<Point>();
        Polyline eyelid = null;
        /// <summary>
        /// Set once an outline is closed. It stops further drawing of that outline until
        /// ClearAllCanvasChildren resets it.
        /// </summary>
        Boolean eyelidDrawComplete = false;
        Polyline gland = null;
        Boolean glandDrawComplete = false;

        /// <summary>
        /// Edit state: the polygon, hit type and vertex index found by the last hover hit-test,
        /// whether a drag is running, and the previous pointer position used for incremental moves.
        /// </summary>
        private Extensions.PolygonHitTypes EditPolygonHitType = Extensions.PolygonHitTypes.None;
        int EditPolygonPartIndex = -1;
        Boolean Editing = false;
        System.Windows.Shapes.Polygon EditPolygon = null;
        /// <summary>
        /// Negative infinity means there is no previous point yet. ModeEdit_MouseDown overwrites it
        /// before any move reads it.
        /// </summary>
        Point EditLastPoint = new Point(Double.NegativeInfinity, Double.NegativeInfinity);

        public MieboScoreAnalyser()
        {
            Loaded += MainWindow_Loaded;
            InitializeComponent();
            Unloaded += MieboScoreAnalyser_Unloaded;
        }
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaches only when DataContext is already the view model. Unload sets DataContext to
            // null and keeps nothing, so a reload leaves annotator as it was unless DataContext is
            // set again.
            var vmObject = (DataContext as MieboScoreAnalyserVM);
            if (vmObject != null)
                vmObject.annotator = this;
        }

        private void MieboScoreAnalyser_Unloaded(object sender, EventArgs e)
        {
            DataContext = null;
            GC.Collect();
        } 
        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Deferred at Background priority until the selection is processed. The early
                // return covers an index with no generated container.
                Action action = () =>
                {
                    images.ScrollIntoView(images.SelectedItem);
                    var selectedIndex = images.SelectedIndex;
                    if (selectedIndex != -1)
                    {
                        var listBoxItem = images.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListBoxItem;
                        if (listBoxItem == null) return;
                        listBoxItem.Focus();
                    }
                };
                Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception exc)
            {
                Logger.LogError("Error while selecting an image", exc);
            }
        }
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
        public void SelectTool(string tool)
        {
            _selectedTool = tool;
            // Switching to edit first closes any half-drawn outline, so the hover hit-test sees
            // only polygons. An outline with too few points is discarded instead of closed.
            if (_selectedTool == edit)
            {
                FinishEyeLidPolygon();
                FinishGlandPolygon();
            }
            imagepane.SelectedTool(tool);
        }

        private void Canvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Any button reaches DrawEyelid. A right press there closes the outline instead of
                // adding a point.
                if (_selectedTool == eyelidmark && !eyelidDrawComplete)
                    DrawEyelid(sender, e);

                Point mousePosition = e.GetPosition(cnv);

                if (_selectedTool == glandmark)
                {
                    // A gland needs an eyelid outline and a press inside it. If the eyelid is
                    // still open, its list includes the trailing mouse point, which then counts as
                    // part of the outline.
                    if (eyeLidPointList == null || eyeLidPointList.Count == 0)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("IFU_MGA_no_lid_contour"), String.Empty);
                        return;
                    }
                    if (!IsInPolygon(eyeLidPointList.ToArray(), mousePosition))
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("GLAND_OUTSIDE_EYELID"), String.Empty);
                        return;
                    }
                    if (!glandDrawComplete)
                        DrawGland(sender, e);
                }

                // Closes any open outline, then starts a drag on whatever the last hover hit-test
                // found.
                if (_selectedTool == edit)
                {
                    FinishEyeLidPolygon();
                    FinishGlandPolygon();
                    ModeEdit_MouseDown(sender, e);
                }
            }
            catch (Exception) { }
        }

        private void Canvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (_selectedTool == eyelidmark && !eyelidDrawComplete)
                    EyeLidNew_MouseMove(sender, e);
                if (_selectedTool == glandmark && !glandDrawComplete)
                    GlandNew_MouseMove(sender, e);
                if (_selectedTool == edit)
                    ModeEdit_MouseMove(sender, e);
            }
            catch (Exception) { }
        }

        private void Canvas_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Runs for every button: it ends any drag and releases the capture taken in
                // ModeEdit_MouseDown.
                Editing = false;
                cnv.ReleaseMouseCapture();
            }
            catch (Exception) { }
        }

        private void DrawEyelid(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            if (e.RightButton == MouseButtonState.Pressed)
            {
                FinishEyeLidPolygon();
                return;
            }
            // The first press adds an anchor. Each press then appends one more point, which
            // EyeLidNew_MouseMove drags along, so after n left presses the polyline holds n+1
            // points.
            if (eyelid == null)
            {
                eyelid = new Polyline();
                eyelid.Stroke = Brushes.Blue;
                eyelid.StrokeThickness = 2;
                eyelid.Points.Add(e.GetPosition(cnv));
                cnv.Children.Add(eyelid);
            }
            // when they click, we add the point that the mouse moved to in EyeLidNew_MouseMove, and add another point to be moved.
            eyelid.Points.Add(e.GetPosition(cnv));
            // The list now refers to the polyline's own point collection, so later moves and
            // finishing change what GetEyeLidPoints reads.
            eyeLidPointList = eyelid.Points;
        }
        private void EyeLidNew_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (eyelid == null) return;

            // set the last point in points to the current mouse location.
            eyelid.Points[eyelid.Points.Count - 1] = e.GetPosition(cnv);

        }

        private void FinishEyeLidPolygon()
        {
            if (eyelid == null) return;
            // More than three points means at least three pressed vertices plus the trailing
            // point. For example, three presses give four points; the trailing one is dropped and
            // a triangle remains. With fewer points, the open polyline is simply removed and
            // drawing can start again.
            if (eyelid.Points.Count > 3)
            {
                // remove the last mouse mouse point.
                eyelid.Points.RemoveAt(eyelid.Points.Count - 1);
                System.Windows.Shapes.Polygon polygon = new System.Windows.Shapes.Polygon();
                polygon.Stroke = Brushes.Blue;
                polygon.StrokeThickness = 2;
                polygon.Points = eyelid.Points;
                // The name is how the drag check in ModeEdit_MouseMove tells an eyelid polygon
                // from a gland polygon.
                polygon.Name = "eyelid";
                cnv.Children.Add(polygon);
                eyelidDrawComplete = true;
            }
            cnv.Children.Remove(eyelid);
            eyelid = null;
        }

        /// <summary>
        /// Converts canvas points to capture pixels. For example, the point (150, 80) on a 600×400
        /// display of a 1200×800 capture becomes (300, 160). An empty or null list gives an empty
        /// result.
        /// </summary>
        public List<Point> GetEyeLidPoints()
        {
            var points = new List<Point>();

            if (eyeLidPointList != null && eyeLidPointList.Count > 0)
            {
                foreach (var point in eyeLidPointList)
                {
                    points.Add(new Point(Convert.ToInt32(point.X * ImageBuffers.CaptureWidth / capturedimage.ActualWidth), Convert.ToInt32(point.Y * ImageBuffers.CaptureHeight / capturedimage.ActualHeight)));
                }
            }
            return points;
        }

        /// <summary>
        /// Works the same way as DrawEyelid, but for the gland outline and with a green stroke.
        /// </summary>
        private void DrawGland(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            if (e.RightButton == MouseButtonState.Pressed)
            {
                FinishGlandPolygon();
                return;
            }
            if (gland == null)
            {
                gland = new Polyline();
                gland.Stroke = Brushes.Green;
                gland.StrokeThickness = 2;
                gland.Points.Add(e.GetPosition(cnv));
                cnv.Children.Add(gland);
            }
            // when they click, we add the point that the mouse moved to in GlandNew_MouseMove, and add another point to be moved.
            gland.Points.Add(e.GetPosition(cnv));
            glandPointList = gland.Points;
        }
        private void GlandNew_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (gland == null) return;

            // set the last point in points to the current mouse location.
            gland.Points[gland.Points.Count - 1] = e.GetPosition(cnv);
        }

        private void FinishGlandPolygon()
        {
            if (gland == null) return;
            // Uses the same rule as FinishEyeLidPolygon: at least three pressed vertices are
            // needed, and the trailing mouse point is dropped.
            if (gland.Points.Count > 3)
            {
                // remove the last mouse mouse point.
                gland.Points.RemoveAt(gland.Points.Count - 1);
                System.Windows.Shapes.Polygon polygon = new System.Windows.Shapes.Polygon();
                polygon.Stroke = Brushes.Green;
                polygon.StrokeThickness = 2;
                polygon.Points = gland.Points;
                polygon.Name = "gland";
                cnv.Children.Add(polygon);
                glandDrawComplete = true;
            }
            cnv.Children.Remove(gland);
            gland = null;
        }

        /// <summary>
        /// Uses the same display-to-capture scaling as GetEyeLidPoints.
        /// </summary>
        public List<Point> GetGlandPoints()
        {
            var points = new List<Point>();

            if (glandPointList != null && glandPointList.Count > 0)
            {
                foreach (var point in glandPointList)
                {
                    points.Add(new Point(Convert.ToInt32(point.X * ImageBuffers.CaptureWidth / capturedimage.ActualWidth), Convert.ToInt32(point.Y * ImageBuffers.CaptureHeight / capturedimage.ActualHeight)));
                }
            }
            return points;
        }

        private void ModeEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only if the preceding hover found a polygon. Capturing the mouse keeps
            // move and up events reaching the canvas when the pointer leaves it. Editing is set
            // even when the hit was not a vertex, and moves then do nothing until release.
            if (EditPolygon == null) return;

            EditLastPoint = e.GetPosition(cnv);

            Editing = true;
            cnv.CaptureMouse();
        }

        private void ModeEdit_MouseMove(object sender, MouseEventArgs e)
        {
            // The hit result is not refreshed during a drag, so the same polygon and vertex keep
            // moving.
            if (Editing)
            {
                if (EditPolygonHitType == Extensions.PolygonHitTypes.Vertex)
                {
                    var p = e.GetPosition(cnv);
                    // A gland vertex may not be dragged outside the eyelid outline, and an eyelid
                    // vertex may not be dragged inside the gland outline. A refused move leaves
                    // EditLastPoint unchanged, so the next accepted move applies the whole offset
                    // since the last accepted position.
                    if (!IsInPolygon(eyeLidPointList.ToArray(), p) && (EditPolygon.Name == "gland"))
                    {
                        return;
                    }
                    if (IsInPolygon(glandPointList.ToArray(), p) && (EditPolygon.Name == "eyelid"))
                    {
                        return;
                    }
                    MoveVertex(e);
                }
            }
            else
            {
                // Re-runs the hit-test on every move while not dragging and shows the move cursor
                // only over a vertex. A null cursor restores the default.
                Cursor cursor = null;
                SetEditPolygon(e.GetPosition(cnv));

                if (EditPolygonHitType == Extensions.PolygonHitTypes.Vertex)
                {
                    // If there's a vertex here, set the move cursor.
                    cursor = Cursors.SizeAll;
                }
                if (cnv.Cursor != cursor) cnv.Cursor = cursor;
            }
        }
        /// <summary>
        /// Moves by offset rather than jumping to the pointer. For example, with EditLastPoint at
        /// (100, 50) and the pointer now at (104, 47), the vertex shifts by (4, -3), and (104, 47)
        /// becomes the reference for the next move.
        /// </summary>
        private void MoveVertex(MouseEventArgs e)
        {
            var p = e.GetPosition(cnv);
            var deltaX = p.X - EditLastPoint.X;
            var deltaY = p.Y - EditLastPoint.Y;
            var newPoint = new Point(EditPolygon.Points[EditPolygonPartIndex].X + deltaX, EditPolygon.Points[EditPolygonPartIndex].Y + deltaY);
            EditPolygon.Points[EditPolygonPartIndex] = newPoint;
            EditLastPoint = p;
        }
        /// <summary>
        /// Walks the canvas children in order and takes the first Polygon whose IsAt reports a hit.
        /// Open polylines are Shapes but not Polygons, so they are skipped. The hit type and vertex
        /// index are written through the out arguments straight into the edit fields.
        /// </summary>
        private void SetEditPolygon(Point point)
        {
            EditPolygon = null;
            // Look for a shape containing this point.
            EditPolygonHitType = Extensions.PolygonHitTypes.None;
            EditPolygonPartIndex = -1;
            foreach (var child in cnv.Children)
            {
                if (child is Shape)
                {
                    var poly = child as System.Windows.Shapes.Polygon;

                    if ((poly != null) && poly.IsAt(point, out EditPolygonHitType, out EditPolygonPartIndex))
                    {
                        EditPolygon = poly;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Empties both point lists, removes every shape from the canvas and reopens both drawing
        /// modes.
        /// </summary>
        public void ClearAllCanvasChildren()
        {
            eyeLidPointList.Clear();
            glandPointList.Clear();
            cnv.Children.Clear();
            eyelidDrawComplete = false;
            glandDrawComplete = false;
        }

        /// <summary>
        /// Loads an eyelid outline given in capture pixels and scales it to the display. For
        /// example, x 900 on an 1800-pixel-wide capture shown 600 wide becomes 300. Null or empty
        /// input changes nothing. The outline is then marked complete, so it cannot be drawn by
        /// hand until cleared.
        /// </summary>
        public void AutoEyeLidPoints(List<Point> autoEyeLidPoints)
        {
            if (autoEyeLidPoints == null || autoEyeLidPoints.Count == 0) return;
            eyeLidPointList.Clear();
            var pointsCollection = new PointCollection();
            foreach (var point in autoEyeLidPoints)
            {
                var x = Convert.ToInt32(point.X * (capturedimage.ActualWidth / ImageBuffers.CaptureWidth));
                var y = Convert.ToInt32(point.Y * (capturedimage.ActualHeight / ImageBuffers.CaptureHeight));
                pointsCollection.Add(new Point(x, y));
                System.Windows.Shapes.Polygon polygon = new System.Windows.Shapes.Polygon();
                polygon.Stroke = Brushes.Blue;
                polygon.StrokeThickness = 2;
                polygon.Name = "eyelid";
                polygon.Points = pointsCollection;
                cnv.Children.Add(polygon);
                eyeLidPointList = pointsCollection;
            }
            eyelidDrawComplete = true;
        }

        /// <summary>
        /// Works the same way as AutoEyeLidPoints, for the gland outline.
        /// </summary>
        public void AutoGlandPoints(List<Point> autoGlandPoints)
        {
            if(autoGlandPoints == null || autoGlandPoints.Count == 0) return;
            glandPointList.Clear();
            var pointsCollection = new PointCollection();
            foreach (var point in autoGlandPoints)
            {
                var x = Convert.ToInt32(point.X * (capturedimage.ActualWidth / ImageBuffers.CaptureWidth));
                var y = Convert.ToInt32(point.Y * (capturedimage.ActualHeight / ImageBuffers.CaptureHeight));
                pointsCollection.Add(new Point(x, y));
                System.Windows.Shapes.Polygon polygon = new System.Windows.Shapes.Polygon();
                polygon.Stroke = Brushes.Green;
                polygon.StrokeThickness = 2;
                polygon.Name = "gland";
                polygon.Points = pointsCollection;
                cnv.Children.Add(polygon);
                glandPointList = pointsCollection;
            }
            glandDrawComplete = true;
        }

        /// <summary>
        /// Even-odd ray test: it counts the edges that straddle the point's Y and cross a
        /// horizontal ray to its right, and an odd count means inside. For the square
        /// (0,0),(10,0),(10,10),(0,10) and the point (5,5), only the edge from (10,0) to (10,10)
        /// crosses at x 10, so the result is true. The straddle condition ensures the two Y values
        /// differ, so the division is never by zero. An empty array returns false.
        /// </summary>
        public static Boolean IsInPolygon(Point[] poly, Point point)
        {
            Boolean result = false;
            int j = poly.Length - 1;
            for (int i = 0; i < poly.Length; i++)
            {
                if (poly[i].Y > point.Y != poly[j].Y > point.Y &&
                    point.X < (poly[j].X - poly[i].X) * (point.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                {
                    result = !result;
                }
                j = i;
            }
            return result;
        }


        public void SaveAnnotations(ImageDetails img)
        {
            try
            {
                // Does the same as the LesionMarker save: it renders parentGrid at capture size,
                // replaces any existing file for this image id and logs failures instead of
                // throwing.
                if (img.IsEdited)
                {
                    var resizedRender = ReSizeImage.Resize(
                        ImageUtil.BitmapImage2Bitmap(RenderVisualService.RenderToPNGImageSource(this.parentGrid)),
                        ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                    if (!Directory.Exists(Environment.CurrentDirectory + @"\Annotations"))
                        Directory.CreateDirectory(Environment.CurrentDirectory + @"\Annotations");
                    if (File.Exists(@"Annotations\" + img.ImageId + ".jpeg"))
                        File.Delete(@"Annotations\" + img.ImageId + ".jpeg");
                    using (var newBitmap = new System.Drawing.Bitmap(resizedRender.Width, resizedRender.Height))
                    {
                        using (var canvas = System.Drawing.Graphics.FromImage(newBitmap))
                        {
                            canvas.DrawImage(resizedRender, new System.Drawing.Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, resizedRender.Width, resizedRender.Height, System.Drawing.GraphicsUnit.Pixel);
                        }
                        resizedRender.Dispose();
                        resizedRender = newBitmap;
                        resizedRender.Save(@"Annotations\" + img.ImageId + ".jpeg");
                        resizedRender.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MGA Error : While saving Image", ex);
            }
        }
    }
}
