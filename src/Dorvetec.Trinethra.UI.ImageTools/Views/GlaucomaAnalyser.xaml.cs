/*
 * Hosts an image view where the user outlines an optic cup and disc on a canvas, and renders a
 * textured 3D surface from a depth bitmap. A disc is drawn first: four to seven clicks are fitted
 * to a minimal bounding circle through ClosestCircle, and that circle is replaced by eight evenly
 * spaced, draggable corner ellipses. The cup is drawn the same way, but only inside the closed
 * disc. Each shape keeps its vertices twice: a working list (tempCupPoints or tempDiscPoints) and
 * the Points of a PolygonControl on the canvas. Edits write to the working list, are checked, and
 * are then copied into the polygon. The view model gets this control through the Loaded handler
 * and calls it through IGlaucomaAnalyser, for example to convert between canvas and capture
 * coordinates, preload automatic outlines or save annotations.
 */
namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
	using Dorvetec.Trinethra.Data;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Media.Media3D;
	using Dorvetec.Trinethra.Util;
	using System.Windows.Controls;
	using Path = System.Windows.Shapes.Path;
	using Shape = System.Windows.Shapes.Shape;
	using Polygon = System.Windows.Shapes.Polygon;
	using Point = System.Windows.Point;
	using Brushes = System.Windows.Media.Brushes;
	using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
	using Dorvetec.Trinethra.Resources;
	using Dorvetec.Trinethra.Resources.UiElements;
	using System.Windows.Threading;
	using Dorvetec.Trinethra.Loging;
	using System.Runtime.Remoting.Contexts;

	/// <summary>
	/// This class is for Glaucoma Analyser
	/// </summary>
	public partial class GlaucomaAnalyser : UserControl, IGlaucomaAnalyser
	{
		#region private fields
		/// <summary>
		/// Serves as both a tool name compared with _selectedTool and the Name given to the cup
		/// polygon and its corner ellipses; the removal loops find elements by this Name.
		/// </summary>
		private static readonly string cup = "cup";

		/// <summary>
		/// Disc counterpart of cup, used both as a tool name and as the element Name of the disc
		/// polygon and its ellipses.
		/// </summary>
		private static readonly string disc = "disc";

		/// <summary>
		/// Working list of cup vertices in canvas coordinates; corner ellipse Tag values index into
		/// it.
		/// </summary>
		private List<Point> tempCupPoints = new List<Point>();

		/// <summary>
		/// Snapshot of tempCupPoints taken just before a drag is applied, so
		/// AddCupPointsWithOldPoint can restore the vertex.
		/// </summary>
		private List<Point> tempCupPoints1 = new List<Point>();

		/// <summary>
		/// Working list of disc vertices in canvas coordinates; it is also the polygon that cup
		/// clicks and cup edits are tested against.
		/// </summary>
		private List<Point> tempDiscPoints = new List<Point>();
		/// <summary>
		/// Snapshot of tempDiscPoints used to revert a rejected disc drag.
		/// </summary>
		private List<Point> tempDiscPoints1 = new List<Point>();
        #region On Load Task
        /// <summary>
        /// The _cup
        /// </summary>

        PolygonControl _cup;

		/// <summary>
		/// The _disc
		/// </summary>
		PolygonControl _disc;

		/// <summary>
		/// The _selected corner ellipse
		/// </summary>
		Path _selectedCornerEllipse;

		/// <summary>
		/// The M optic disc mask
		/// </summary>
		private byte[] _mOpticDiscMask = null;
		#endregion
		#region 3D Variable
		/// <summary>
		/// Rotation limits in degrees; Rotate clamps RotationX and RotationY to these bounds.
		/// </summary>
		public int MaxXAngle = 20;
		public int MaxYAngle = 20;
		public int MinXAngle = -20;
		public int MinYAngle = -20;
		/// <summary>
		/// Divides the green channel of the depth map to get vertex height, so a value of 255
		/// becomes 127.5 when this is 2.
		/// </summary>
		public double InvZScale = 2;
		/// <summary>
		/// Degrees added or removed by each Rotate call.
		/// </summary>
		public double RotationStep = 1;
		/// <summary>
		/// Overwritten by CreateMesh with the size of the optic disc image.
		/// </summary>
		private int imageWidth = 200;
		private int imageHeight = 200;
		/// <summary>
		/// Angle in degrees of the diagonal points that GeneratePointsFromCircle places between the
		/// axis points.
		/// </summary>
		private const int angle = 45;
		private string _selectedTool;
		/// <summary>
		/// rx and ry are grouped in r and applied to the mesh; CreateMesh must run before Rotate,
		/// because it is where they are created.
		/// </summary>
		private RotateTransform3D rx;
		private RotateTransform3D ry;
		private Transform3DGroup r;
		private double RotationX;
		private double RotationY;
		private ModelVisual3D modelVisual;
		/// <summary>
		/// Rotate moves a different angle for each member; the X members turn rx and the Y members
		/// turn ry.
		/// </summary>
		public enum RoatationType
		{
			X_Plus = 0,
			X_Minus = 1,
			Y_Plus = 2,
			Y_Minus = 3
		}
		#endregion
		#endregion
		#region Constructor and Events
		/// <summary>
		/// Initializes a new instance of the <see cref="GlaucomaAnalyser"/> class.
		/// </summary>
		public GlaucomaAnalyser()
		{
			// Loaded is subscribed before InitializeComponent, while InitiateCupDisc must come
			// after it because it adds children to cnv, which InitializeComponent creates.
			Loaded += GlaucomaAnalyser_Loaded;
			InitializeComponent();
			InitiateCupDisc();
			Unloaded += GlaucomaAnalyser_Unloaded;
		}

		private void GlaucomaAnalyser_Loaded(object sender, RoutedEventArgs e)
		{
			// Hands this control to the view model so it can call the annotation methods; nothing
			// is registered if the DataContext is another type.
			var vm = this.DataContext as GlaucomaAnalyserVM;
			if (vm != null)
				vm.GlaucomaAnalyserAnnotator = this;
		}
		private void GlaucomaAnalyser_Unloaded(object sender, RoutedEventArgs e)
		{
			// Dropping the DataContext detaches the view model before a forced collection.
			this.DataContext = null;
			GC.Collect();
		}

		/// <summary>
		/// Images the selection changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// The scroll and focus are deferred at Background priority so the ListBoxItem
				// container exists when it is looked up; the try block covers only the scheduling,
				// not the deferred action.
				Action action = () =>
				{
					images.ScrollIntoView(images.SelectedItem);
					var selectedIdx = images.SelectedIndex;
					if (selectedIdx != -1)
					{
						var cont = images.ItemContainerGenerator.ContainerFromIndex(selectedIdx) as ListBoxItem;
						// A virtualised item that has not been generated has no container, so
						// focus is skipped.
						if (cont == null) { return; }
						cont.Focus();
					}
				};
				Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
			}
			catch (Exception ex)
			{
				Logger.LogError("Error while selecting an image", ex);
			}
		}
		#endregion

		#region Annotation Helper Functions
		/// <summary>
		/// Resets the position and zoom of image canvas.
		/// </summary>
		public void Reset()
		{
			imagepane.Reset();
		}

		/// <summary>
		/// Zooms the in.
		/// </summary>
		public void ZoomIn()
		{
			imagepane.ZoomIn();
		}

		/// <summary>
		/// Zooms the out.
		/// </summary>
		public void ZoomOut()
		{
			imagepane.ZoomOut();
		}

		/// <summary>
		/// Selects the tool.
		/// </summary>
		/// <param name="tool">The tool.</param>
		public void SelectTool(string tool)
		{
			// Stored here as well as passed to imagepane, because the mouse handlers compare it
			// with cup and disc to decide what a click draws or whether a corner may be dragged.
			_selectedTool = tool;
			imagepane.SelectedTool(tool);
		}
		#endregion

		#region Draw Cup and Disc
		/// <summary>
		/// Clears all canvas children.
		/// </summary>
		void IGlaucomaAnalyser.ClearAllCanvasChildren()
		{
			// Empties both working lists and polygons and recreates the cup and disc polygons
			// through ClearCupandDisc.
			ClearCupandDisc();
		}

		/// <summary>
		/// Handles the MouseDown event of the Canvas control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// A corner ellipse is being dragged, so the click must not add a new vertex.
				if (_selectedCornerEllipse != null)
				{
					return; // don't do anything if dragging
				}
				// Get point where the mouse is pressed
				Point point = e.GetPosition(cnv);

				// Change Cup and Disc figure to Closed figure during right-clicked mouse down.
				if (e.ChangedButton == MouseButton.Right && e.ButtonState == MouseButtonState.Pressed)
				{
					// A right-click closes the cup first; only when the cup is already closed does
					// it close the disc.
					if (!_cup.IsClosed)
					{
						_cup.IsClosed = true;
					}
					else if (!_disc.IsClosed)
					{
						_disc.IsClosed = true;
					}
				}

				// Left-clicks add a vertex to whichever shape the current tool names; any other
				// tool does nothing here.
				if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
				{
					if (_selectedTool == cup)
					{
						DrawCup(point);
					}
					else if (_selectedTool == disc)
					{
						DrawDisc(point);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Error during mouse down event", ex);
			}
		}

		/// <summary>
		/// Canvas_s the mouse move.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		private void Canvas_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				string name = string.Empty;
				var elsource = e.Source as FrameworkElement;
				if (elsource != null)
				{
					name = elsource.Name;
				}
				// Only drags a corner chosen in CornerEllipseMouseDown (or by a right mouse-up);
				// otherwise the move is ignored.
				if (_selectedCornerEllipse == null) return;

				Point point = e.GetPosition(cnv);

				if (!(_selectedCornerEllipse.Data is EllipseGeometry geometry)) return;
				// Moving the EllipseGeometry centre moves the visible handle; the vertex lists
				// change only later in CornerEllipseMouseUp.
				geometry.Center = point; // show corner ellipse where mouse is
				var er = _selectedCornerEllipse.Tag;
				int tagvalue = (int)er;
			}
			catch (Exception ex)
			{
				Logger.LogError("Error during mouse move event", ex);
			}
		}

		/// <summary>
		/// Handles the MouseUp event of the Canvas control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Allow selection when the mouse up action is done.
			_selectedCornerEllipse = null;
		}
		#endregion
		/// <summary>
		/// Clears the cup.
		/// </summary>
		private void ClearCup()
		{
			try
			{
				UIElement itemToRemove = null;
				// Walks backwards so removing a child does not shift the indexes still to be
				// visited.
				for (int i = cnv.Children.Count - 1; i >= 0; i--)
				{
					UIElement s = cnv.Children[i];
					itemToRemove = s;

					if (s is Path && ((FrameworkElement)itemToRemove).Name == cup)
					{
						cnv.Children.Remove(itemToRemove);
					}
				}

				tempCupPoints.Clear();

				// Reassign the cup since it has been removed
				_cup.Points.Clear();
				// A new cup polygon with the same Name and styling is created and added so later
				// cup drawing has a target.
				_cup = new PolygonControl
				{
					Name = cup,
					Stroke = Brushes.Blue,
					StrokeThickness = 2,
					Fill = Brushes.Transparent
				};
				cnv.Children.Add(_cup);
			}
			catch (Exception ex)
			{
				Logger.LogError("Error while clearing cup", ex);
			}
		}

		private void ClearCupandDisc()
		{
			// Clears both working lists and both polygons, then InitiateCupDisc empties the canvas
			// and adds fresh cup and disc polygons.
			tempCupPoints.Clear();
			tempDiscPoints.Clear();
			_cup.Points.Clear();
			_disc.Points.Clear();


			foreach (Point p in _disc.Points)
			{
				cnv.Children.Remove(GetCornerEllipse(p, _disc.Points.Count, disc));
			}
			foreach (Point p in _cup.Points)
			{
				cnv.Children.Remove(GetCornerEllipse(p, _cup.Points.Count, cup));
			}
			InitiateCupDisc();


		}

		/// <summary>
		/// Generates the circle.
		/// </summary>
		/// <param name="center">The center.</param>
		/// <param name="radious">The radious.</param>
		/// <param name="allpoints">All points.</param>
		/// <param name="name">The name.</param>
		private void GeneratePointsFromCircle(Point center, double radious, List<Point> allpoints, string name)
		{
			// Unit offsets for the diagonal points; for 45 degrees both are about 0.7071.
			var x1 = Math.Cos(angle * (Math.PI / 180));
			var y1 = Math.Sin(angle * (Math.PI / 180));

			UIElement itemToRemove = null;
			UIElement itemToRemove1 = null;
			// Places eight points on the circle, clockwise on screen starting at the top, since
			// canvas Y grows downwards. With centre (100,100) and radius 10 they are (100,90),
			// (107.07,92.93), (110,100), (107.07,107.07), (100,110), (92.93,107.07), (90,100) and
			// (92.93,92.93). Each point gets a corner ellipse tagged 0 to 7 and is added to both
			// the working list and the polygon.
			if (name == disc)
			{

				// Removes the click markers named disc before the eight generated ellipses are
				// added.
				for (int i = cnv.Children.Count - 1; i >= 0; i--)
				{
					UIElement s = cnv.Children[i];
					itemToRemove = s;
					if (s is Path && ((FrameworkElement)itemToRemove).Name == disc)
					{
						cnv.Children.Remove(itemToRemove);
					}
				}
				tempDiscPoints.Clear();

				cnv.Children.Add(GetCornerEllipse(new Point(center.X, center.Y - radious), 0, disc));
				tempDiscPoints.Add(new Point(center.X, center.Y - radious));
				_disc.Points.Add(new Point(center.X, center.Y - radious));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X + (radious * x1), center.Y - (radious * y1)), 1, disc));
				tempDiscPoints.Add(new Point(center.X + (radious * x1), center.Y - (radious * y1)));
				_disc.Points.Add(new Point(center.X + (radious * x1), center.Y - (radious * y1)));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X + radious, center.Y), 2, disc));
				tempDiscPoints.Add(new Point(center.X + radious, center.Y));
				_disc.Points.Add(new Point(center.X + radious, center.Y));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X + (radious * x1), center.Y + (radious * y1)), 3, disc));
				tempDiscPoints.Add(new Point(center.X + (radious * x1), center.Y + (radious * y1)));
				_disc.Points.Add(new Point(center.X + (radious * x1), center.Y + (radious * y1)));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X, center.Y + radious), 4, disc));
				tempDiscPoints.Add(new Point(center.X, center.Y + radious));
				_disc.Points.Add(new Point(center.X, center.Y + radious));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X - (radious * x1), center.Y + (radious * y1)), 5, disc));
				tempDiscPoints.Add(new Point(center.X - (radious * x1), center.Y + (radious * y1)));
				_disc.Points.Add(new Point(center.X - (radious * x1), center.Y + (radious * y1)));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X - radious, center.Y), 6, disc));
				tempDiscPoints.Add(new Point(center.X - radious, center.Y));
				_disc.Points.Add(new Point(center.X - radious, center.Y));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X - (radious * x1), center.Y - (radious * y1)), 7, disc));
				tempDiscPoints.Add(new Point(center.X - (radious * x1), center.Y - (radious * y1)));
				_disc.Points.Add(new Point(center.X - (radious * x1), center.Y - (radious * y1)));
			}
			else if (name == cup)
			{

				// Removes the cup click markers in the same backward walk used for the disc.
				for (int i = cnv.Children.Count - 1; i >= 0; i--)
				{
					UIElement s = cnv.Children[i];
					itemToRemove1 = s;
					if (s is Path && ((FrameworkElement)itemToRemove1).Name == cup)
					{
						cnv.Children.Remove(itemToRemove1);
					}
				}
				tempCupPoints.Clear();

				cnv.Children.Add(GetCornerEllipse(new Point(center.X, center.Y - radious), 0, cup));
				tempCupPoints.Add(new Point(center.X, center.Y - radious));
				_cup.Points.Add(new Point(center.X, center.Y - radious));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X + (radious * x1), center.Y - (radious * y1)), 1, cup));
				tempCupPoints.Add(new Point(center.X + (radious * x1), center.Y - (radious * y1)));
				_cup.Points.Add(new Point(center.X + (radious * x1), center.Y - (radious * y1)));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X + radious, center.Y), 2, cup));
				tempCupPoints.Add(new Point(center.X + radious, center.Y));
				_cup.Points.Add(new Point(center.X + radious, center.Y));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X + (radious * x1), center.Y + (radious * y1)), 3, cup));
				tempCupPoints.Add(new Point(center.X + (radious * x1), center.Y + (radious * y1)));
				_cup.Points.Add(new Point(center.X + (radious * x1), center.Y + (radious * y1)));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X, center.Y + radious), 4, cup));
				tempCupPoints.Add(new Point(center.X, center.Y + radious));
				_cup.Points.Add(new Point(center.X, center.Y + radious));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X - (radious * x1), center.Y + (radious * y1)), 5, cup));
				tempCupPoints.Add(new Point(center.X - (radious * x1), center.Y + (radious * y1)));
				_cup.Points.Add(new Point(center.X - (radious * x1), center.Y + (radious * y1)));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X - radious, center.Y), 6, cup));
				tempCupPoints.Add(new Point(center.X - radious, center.Y));
				_cup.Points.Add(new Point(center.X - radious, center.Y));
				cnv.Children.Add(GetCornerEllipse(new Point(center.X - (radious * x1), center.Y - (radious * y1)), 7, cup));
				tempCupPoints.Add(new Point(center.X - (radious * x1), center.Y - (radious * y1)));
				_cup.Points.Add(new Point(center.X - (radious * x1), center.Y - (radious * y1)));

				// Counts the generated cup points until the first one that lies outside the disc
				// polygon.
				int count = 0;
				foreach (Point item in tempCupPoints)
				{
					if (!IsInPolygon(tempDiscPoints.ToArray(), item))
					{
						break;
					}
					count++;
				}
				// Unless all eight generated cup points are inside the disc, the whole cup is
				// discarded and the user is alerted.
				if (count != 8)
				{
					ClearCup();
					DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("NOTIFICATION_CUPDISCVALIDATION"), "");
				}
			}
		}

		/// <summary>
		/// To detect the given point is inside the given polygyon.
		/// </summary>
		/// <param name="poly">The poly.</param>
		/// <param name="point">The point.</param>
		/// <returns></returns>
		public static bool IsInPolygon(Point[] poly, Point point)
		{
			// Even-odd ray casting: each edge that straddles the point's Y and crosses to the
			// right of the point flips the result. For the square (0,0),(10,0),(10,10),(0,10) and
			// point (5,5), only the edge at x=10 lies to the right, so one flip gives true. An
			// empty array gives false.
			var isInPolygon = false;
			// j trails i by one, so the first edge joins the last vertex to the first and the
			// polygon is treated as closed.
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			{
				if ((poly[i].Y > point.Y) != (poly[j].Y > point.Y) &&
					point.X < (poly[j].X - poly[i].X) * (point.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
				{
					isInPolygon = !isInPolygon;
				}
			}
			return isInPolygon;
		}

		/// <summary>
		/// Checks if Polygon is convex.
		/// </summary>
		/// <param name="Points">The points.</param>
		/// <returns></returns>
		public bool PolygonIsConvex(List<Point> Points)
		{
			// Records whether negative and positive turns have been seen; once both appear, the
			// vertices bend both ways and the polygon is not convex.
			bool is_larger = false;
			bool is_smaller = false;

			int num_points = Points.Count;
			for (int A = 0; A < num_points; A++)
			{
				// Indexes wrap with modulo so the last two triples reuse the first vertices. An
				// empty list skips the loop and returns true.
				int B = (A + 1) % num_points;
				int C = (B + 1) % num_points;

				// Get the cross product.
				double cross_product =
					CrossProductLength(
						Points[A].X, Points[A].Y,
						Points[B].X, Points[B].Y,
						Points[C].X, Points[C].Y);

				// See if it is positive or negative.
				if (cross_product < 0)
				{
					is_larger = true;
				}
				else if (cross_product > 0)
				{
					is_smaller = true;
				}
				if (is_larger && is_smaller)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// To caluculate corss product of point.
		/// </summary>
		/// <param name="Ax">a.x.</param>
		/// <param name="Ay">a.y.</param>
		/// <param name="Bx">The bx.</param>
		/// <param name="By">The by.</param>
		/// <param name="Cx">The cx.</param>
		/// <param name="Cy">The cy.</param>
		/// <returns></returns>
		public static double CrossProductLength(double Ax, double Ay, double Bx, double By, double Cx, double Cy)
		{
			// Get the vectors' coordinates.
			double BAx = Ax - Bx;
			// Builds vectors from B to A and from B to C.
			double BAy = Ay - By;
			double BCx = Cx - Bx;
			double BCy = Cy - By;

			// Calculate the Z coordinate of the cross product.
			return (BAx * BCy - BAy * BCx);
		}

		/// <summary>
		/// Draws the cup.
		/// </summary>
		/// <param name="point">The point.</param>
		private void DrawCup(Point point)
		{
			// The cup can only be drawn once the disc is closed, because every cup click is tested
			// against the disc polygon.
			if (_disc.IsClosed)
			{
				// At most four manual clicks are accepted; the fourth triggers the circle fit
				// below.
				if (tempCupPoints.Count < 4)
				{
					if (IsInPolygon(tempDiscPoints.ToArray(), point))
					{
						cnv.Children.Add(GetCornerEllipse(point, _cup.Points.Count, cup));
						tempCupPoints.Add(point);
					}
					else
					{
						DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NOTIFICATION_CUPDISCVALIDATION"), string.Empty);
					}
				}
				else
				{
					if (_selectedTool == cup)
					{
						DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("NOTIFICATION_MAXIMUM_DOTS_CUP"), string.Empty);
					}
				}
				// After the fourth click the list holds four points; the fit replaces them with
				// eight, so later clicks fall into the maximum-dots alert.
				if (tempCupPoints.Count != 0 && tempCupPoints.Count < 8 && tempCupPoints.Count >= 4)
				{
					var pts = new List<Point>();
					Point result = new Point();
					var radii = default(double);
					pts = tempCupPoints;
					ClosestCircle.FindMinimalBoundingCircle(pts, ref result, ref radii);

					// GeneratePointsFromCircle clears and refills tempCupPoints, which is the same
					// list as pts; the circle has already been computed at this point.
					GeneratePointsFromCircle(result, radii, pts, cup);
					_cup.IsClosed = true;
					HideShowSelection(true, cup);
				}
			}
			else
			{
				DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("DRAW_DISC_FIRST"), string.Empty);
			}
		}

		/// <summary>
		/// Draws the disc.
		/// </summary>
		/// <param name="point">The point.</param>
		private void DrawDisc(Point point)
		{
			// Each click adds a marker and a working vertex; after four of them the fit below
			// replaces them with eight points, so the list reaches 8 only through the fit.
			if (tempDiscPoints.Count < 8)
			{
				cnv.Children.Add(GetCornerEllipse(point, _disc.Points.Count, disc));
				tempDiscPoints.Add(point);
			}
			else
			{
				if (_selectedTool == disc)
				{
					DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("NOTIFICATION_MAXIMUMDOTS"), string.Empty);
				}
			}
			if (tempDiscPoints.Count != 0 && tempDiscPoints.Count < 8 && tempDiscPoints.Count >= 4)
			{
				var pts = new List<Point>();
				Point result = new Point();
				var radii = default(double);
				// Uses a copy, because GeneratePointsFromCircle clears tempDiscPoints while it
				// regenerates the points.
				pts = tempDiscPoints.ToList();
				ClosestCircle.FindMinimalBoundingCircle(pts, ref result, ref radii);
				GeneratePointsFromCircle(result, radii, pts, disc);
				_disc.IsClosed = true;
				HideShowSelection(true, disc);
			}
		}

		/// <summary>
		/// Gets the corner ellipse.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		Path GetCornerEllipse(Point point, int index, string elementName)
		{
			// Cup handles are blue and disc handles green, matching their polygon strokes.
			SolidColorBrush brush = Brushes.Blue;
			if (elementName == disc)
			{
				brush = Brushes.Green;
			}
			EllipseGeometry geometry = new EllipseGeometry { Center = point, RadiusX = 4 };
			geometry.RadiusY = geometry.RadiusX;
			// The Name lets removal and visibility loops find the handle by shape; the Tag index
			// is read back as the vertex row when a drag ends.
			Path path = new Path { Data = geometry, Fill = brush, Name = elementName };
			path.MouseDown += CornerEllipseMouseDown;
			path.MouseUp += CornerEllipseMouseUp;
			path.MouseEnter += CornerEllipseMouseEnter;
			path.MouseLeave += CornerEllipseMouseLeave;
			path.Tag = index;
			return path;
		}

		/// <summary>
		/// Cornerellipses the mouse up.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void CornerEllipseMouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// A right mouse-up selects the ellipse without applying an edit, which makes
				// Canvas_MouseMove move it afterwards.
				if (e.ChangedButton.ToString() == "Right")
				{
					_selectedCornerEllipse = sender as Path;
				}
				else
				{
					string name = string.Empty;
					Cursor = Cursors.Arrow;
					var elsource = e.Source as FrameworkElement;
					if (elsource != null)
					{
						name = elsource.Name;
					}
					// Left mouse-ups only matter after CornerEllipseMouseDown has chosen an
					// ellipse. Canvas_MouseUp clears that choice, so this handler relies on the
					// choice still being set when it runs.
					if (_selectedCornerEllipse == null) return;
					int row = (int)_selectedCornerEllipse.Tag;
					Point point = e.GetPosition(cnv);

					if (!(_selectedCornerEllipse.Data is EllipseGeometry geometry)) return;

					if (name == cup)
					{
						// Edits apply only after the shape has been regenerated into eight points;
						// a shape still being clicked in is left alone.
						if (tempCupPoints.Count < 5)
						{
							return;
						}
						if (row < 8 && _selectedTool == cup)
						{
							// Snapshot taken before the vertex is overwritten, so a rejected edit
							// can be restored.
							tempCupPoints1 = tempCupPoints.ToList();

							// A moved cup vertex must stay inside the disc and keep the cup
							// convex; otherwise the old position is restored.
							if (IsInPolygon(tempDiscPoints.ToArray(), new Point(_selectedCornerEllipse.ActualWidth, _selectedCornerEllipse.ActualHeight)))
							{
								tempCupPoints[row] = new Point(_selectedCornerEllipse.ActualWidth, _selectedCornerEllipse.ActualHeight);
								if (PolygonIsConvex(tempCupPoints))
								{
									AddCupPointsWithNewPoint(row);
								}
								else
								{
									AddCupPointsWithOldPoint(row);
								}
							}
							else
							{
								AddCupPointsWithOldPoint(row);
							}
						}
					}
					else if (name == disc)
					{
						if (tempDiscPoints.Count < 5)
						{
							return;
						}
						if (row < 8 && _selectedTool == disc)
						{
							tempDiscPoints1 = tempDiscPoints.ToList();
							tempDiscPoints[row] = new Point(_selectedCornerEllipse.ActualWidth, _selectedCornerEllipse.ActualHeight);
							if (PolygonIsConvex(tempDiscPoints))
							{
								// When a cup exists, a disc vertex that would land inside the cup
								// polygon is rejected, which keeps the cup within the disc.
								if (tempCupPoints != null && tempCupPoints.Count > 4)
								{

									if (!IsInPolygon(tempCupPoints.ToArray(), new Point(_selectedCornerEllipse.ActualWidth, _selectedCornerEllipse.ActualHeight)))
									{
										AddDiscPointsWithNewPoint(row);
									}
									else
									{
										AddDiscPointsWithOldPoint(row);
									}
								}
								else
								{
									AddDiscPointsWithNewPoint(row);
								}
							}
							else
							{
								AddDiscPointsWithOldPoint(row);
							}
						}
					}
				}


			}
			catch (Exception ex)
			{
				Logger.LogError("Error during mouse up event", ex);
			}
		}

		/// <summary>
		/// Cornerellipses the mouse down.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void CornerEllipseMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging is allowed only when the ellipse belongs to the shape of the active tool;
			// cup handles cannot be moved with the disc tool.
			if (((FrameworkElement)sender).Name == disc && _selectedTool == disc || (((FrameworkElement)sender).Name == cup && _selectedTool == cup))
			{
				if (e.ChangedButton.ToString() != "Right")
				{
					// The SizeAll cursor marks the drag; CornerEllipseMouseUp sets it back to
					// Arrow.
					Cursor = Cursors.SizeAll;
					if (!(sender is Path path)) return;
					_selectedCornerEllipse = path;
					string name = string.Empty;
					var elsource = e.Source as FrameworkElement;
					if (elsource != null)
					{
						name = elsource.Name;
					}
				}
			}
		}

		/// <summary>
		/// Cornerellipses the mouse leave.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		private void CornerEllipseMouseLeave(object sender, MouseEventArgs e)
		{
			if (!(sender is Path path)) return;
			if (!(path.Data is EllipseGeometry geometry)) return;
			// Restores the normal handle radius of 4 that CornerEllipseMouseEnter enlarged.
			geometry.RadiusX = 4;
			geometry.RadiusY = geometry.RadiusX;
		}

		/// <summary>
		/// Cornerellipses the mouse enter.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		private static void CornerEllipseMouseEnter(object sender, MouseEventArgs e)
		{
			if (!(sender is Path path)) return;
			if (!(path.Data is EllipseGeometry geometry)) return;
			// Enlarges the handle under the mouse from 4 to 6 so it is easier to grab.
			geometry.RadiusX = 6;
			geometry.RadiusY = geometry.RadiusX;
		}

		/// <summary>
		/// Initiates the cup disc.
		/// </summary>
		private void InitiateCupDisc()
		{

			_cup = new PolygonControl
			{
				Name = cup,
				Stroke = Brushes.Blue,
				StrokeThickness = 2,
				Fill = Brushes.Transparent
			};

			_disc = new PolygonControl
			{
				Name = disc,
				Stroke = Brushes.Green,
				StrokeThickness = 2,
				Fill = Brushes.Transparent
			};

			// Clearing the canvas removes every marker and polygon, so it leaves exactly two
			// children: the new cup and disc polygons.
			cnv.Children.Clear();
			cnv.Children.Add(_cup);
			cnv.Children.Add(_disc);
		}

		/// <summary>
		/// Hides the show selection.
		/// </summary>
		/// <param name="show">if set to <c>true</c> [show].</param>
		/// <param name="element">The element.</param>
		private void HideShowSelection(bool show, string element)
		{
			// Each child is cast to Shape here, and only Paths and Polygons whose Name matches the
			// element change visibility.
			foreach (Shape shape in cnv.Children)
			{
				if (shape is Path || shape is Polygon)
				{
					if (shape.Name == element)
					{
						shape.Visibility = show ? Visibility.Visible : Visibility.Hidden;
					}
				}
			}
		}

		/// <summary>
		/// Adds the disc points with new point.
		/// </summary>
		/// <param name="index">The index.</param>
		private void AddDiscPointsWithNewPoint(int index)
		{
			// Commits the dragged position: the moved handle is removed and a new one is drawn at
			// the stored point with the same index, then the polygon is rebuilt from the working
			// list.
			tempDiscPoints[index] = new Point(_selectedCornerEllipse.ActualWidth, _selectedCornerEllipse.ActualHeight);
			DeletePathDetails(disc);
			cnv.Children.Add(GetCornerEllipse(tempDiscPoints[index], index, disc));

			_disc.Points.Clear();

			for (int i = 0; i < tempDiscPoints.Count; i++)
			{
				_disc.Points.Add(tempDiscPoints[i]);
			}
		}

		/// <summary>
		/// Adds the disc points with old point.
		/// </summary>
		/// <param name="index">The index.</param>
		private void AddDiscPointsWithOldPoint(int index)
		{
			// Restores the vertex from the snapshot taken in CornerEllipseMouseUp and redraws its
			// handle there, so a rejected drag leaves the disc unchanged.
			tempDiscPoints[index] = new Point(tempDiscPoints1[index].X, tempDiscPoints1[index].Y);
			DeletePathDetails(disc);
			cnv.Children.Add(GetCornerEllipse(tempDiscPoints1[index], index, disc));

			_disc.Points.Clear();

			for (int i = 0; i < tempDiscPoints.Count; i++)
			{
				_disc.Points.Add(tempDiscPoints[i]);
			}
		}

		/// <summary>
		/// Adds the cup points with new point.
		/// </summary>
		/// <param name="index">The index.</param>
		private void AddCupPointsWithNewPoint(int index)
		{
			// Cup counterpart of AddDiscPointsWithNewPoint.
			tempCupPoints[index] = new Point(_selectedCornerEllipse.ActualWidth, _selectedCornerEllipse.ActualHeight);
			DeletePathDetails(cup);
			cnv.Children.Add(GetCornerEllipse(tempCupPoints[index], index, cup));

			_cup.Points.Clear();

			for (int i = 0; i < tempCupPoints.Count; i++)
			{
				_cup.Points.Add(tempCupPoints[i]);
			}
		}

		/// <summary>
		/// Adds the cup points with old point.
		/// </summary>
		/// <param name="index">The index.</param>
		private void AddCupPointsWithOldPoint(int index)
		{
			// Cup counterpart of AddDiscPointsWithOldPoint, using tempCupPoints1 as the snapshot.
			tempCupPoints[index] = new Point(tempCupPoints1[index].X, tempCupPoints1[index].Y);
			DeletePathDetails(cup);
			cnv.Children.Add(GetCornerEllipse(tempCupPoints1[index], index, cup));

			_cup.Points.Clear();

			for (int i = 0; i < tempCupPoints.Count; i++)
			{
				_cup.Points.Add(tempCupPoints[i]);
			}
		}

		/// <summary>
		/// Deletes the path details.
		/// </summary>
		/// <param name="tool">The tool.</param>
		private void DeletePathDetails(string tool)
		{
			UIElement itemToRemove = null;
			// Removes only the child that is the currently selected ellipse with the given Name;
			// other handles stay.
			for (int i = cnv.Children.Count - 1; i >= 0; i--)
			{
				UIElement s = cnv.Children[i];
				itemToRemove = s;

				if (s is Path && ((FrameworkElement)itemToRemove).Name == tool && itemToRemove == _selectedCornerEllipse)
				{
					cnv.Children.Remove(itemToRemove);
				}
			}
		}

		/// <summary>
		/// Gets the disc point.
		/// </summary>
		/// <returns></returns>
		public List<Point> GetDiscPoint()
		{
			// Converts canvas coordinates to capture-image pixels. With an image shown 800 wide
			// and a capture width of 2400, x 100 becomes 300. Convert.ToInt32 rounds halves to
			// even, and a zero ActualWidth makes the division non-finite, so Convert.ToInt32
			// throws OverflowException.
			List<Point> optList = new List<Point>();
			if (_disc.Points != null && _disc.Points.Count > 0)
			{
				foreach (Point item in _disc.Points)
				{
					optList.Add(new Point(Convert.ToInt32(item.X * ImageBuffers.CaptureWidth / capturedimage.ActualWidth), Convert.ToInt32(item.Y * ImageBuffers.CaptureHeight / capturedimage.ActualHeight)));
				}
			}
			return optList;
		}

		/// <summary>
		/// Gets the cup points.
		/// </summary>
		/// <returns></returns>
		public List<Point> GetCupPoints()
		{
			// Same scaling as GetDiscPoint, applied to the cup polygon.
			List<Point> optList = new List<Point>();
			if (_cup.Points != null && _cup.Points.Count > 0)
			{
				foreach (Point item in _cup.Points)
				{
					optList.Add(new Point(Convert.ToInt32(item.X * ImageBuffers.CaptureWidth / capturedimage.ActualWidth), Convert.ToInt32(item.Y * ImageBuffers.CaptureHeight / capturedimage.ActualHeight)));
				}
			}
			return optList;
		}

		/// <summary>
		/// Creates the save bitmap.
		/// </summary>
		/// <remarks> To Create Black and White Bitmap for Spec Images </remarks>
		private void CreateSaveBitmap()
		{
			try
			{
				Canvas canvas = cnv;
				canvas.Background = new SolidColorBrush(Colors.Transparent);

				int dpi = 96;

				RenderTargetBitmap bitmap = new RenderTargetBitmap(Convert.ToInt32(canvas.ActualWidth), Convert.ToInt32(canvas.ActualHeight), dpi, dpi, PixelFormats.Pbgra32);

				bitmap.Render(canvas);

				double expectedAspectRatio = (double)4 / 3;
				double croppedWidth = (expectedAspectRatio * canvas.ActualHeight);
				double x = (canvas.ActualWidth - croppedWidth) / 2;

				CroppedBitmap croppedImage = new CroppedBitmap(bitmap, new System.Windows.Int32Rect((int)x, 0, (int)croppedWidth, (int)canvas.ActualHeight));

				BitmapSource scaled = new TransformedBitmap(croppedImage,
				new ScaleTransform(
					(double)ImageBuffers.CaptureWidth / croppedImage.Width,
					(double)ImageBuffers.CaptureHeight / croppedImage.Height)
					);
				Bitmap onlyImage;
				using (MemoryStream outStream = new MemoryStream())
				{
					BmpBitmapEncoder enc = new BmpBitmapEncoder();
					enc.Frames.Add(BitmapFrame.Create(scaled));
					enc.Save(outStream);
					onlyImage = new Bitmap(outStream);
					_mOpticDiscMask = ImageUtil.BitmapToByteArray(onlyImage, 0, 0);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Error while creating and saving bitmap", ex);
			}
		}

		/// <summary>
		/// Discs the cup image.
		/// </summary>
		/// <returns></returns>
		public byte[] DiscCupImage()
		{
			// Returns the stored mask buffer, which is null until it is filled.
			return _mOpticDiscMask;
		}

		/// <summary>
		/// Autoes the disc points.
		/// </summary>
		/// <param name="discList">The disc list.</param>
		public void AutoDiscPoints(List<Point> discList)
		{
			// Starts from empty shapes, then adds the supplied disc points directly without a
			// circle fit or limit on count.
			ClearCupandDisc();
			InitiateCupDisc();
			_selectedTool = disc;
			foreach (Point point in discList)
			{
				// UpdateLayout keeps ActualWidth and ActualHeight current for the
				// capture-to-canvas scaling, which is the inverse of GetDiscPoint.
				capturedimage.Focus();
				capturedimage.UpdateLayout();
				var x = Convert.ToInt32(point.X * (capturedimage.ActualWidth / ImageBuffers.CaptureWidth));
				var y = Convert.ToInt32(point.Y * (capturedimage.ActualHeight / ImageBuffers.CaptureHeight));
				// The index is taken before the point is added, so the handles are tagged 0, 1, 2
				// and so on, matching positions in tempDiscPoints.
				cnv.Children.Add(GetCornerEllipse(new Point(x, y), _disc.Points.Count, disc));

				_disc.Points.Add(new Point(x, y));
				tempDiscPoints.Add(new Point(x, y));
			}
			_disc.IsClosed = true;
			HideShowSelection(true, disc);
		}

		/// <summary>
		/// Autoes the cup points.
		/// </summary>
		/// <param name="cupList">The cup list.</param>
		public void AutoCupPoints(List<Point> cupList)
		{
			// Appends to the existing cup without clearing it and without testing against the
			// disc; the disc should be loaded first through AutoDiscPoints.
			_selectedTool = cup;
			foreach (Point point in cupList)
			{
				var x = Convert.ToInt32(point.X * (capturedimage.ActualWidth / ImageBuffers.CaptureWidth));
				var y = Convert.ToInt32(point.Y * (capturedimage.ActualHeight / ImageBuffers.CaptureHeight));
				cnv.Children.Add(GetCornerEllipse(new Point(x, y), _cup.Points.Count, cup));
				_cup.Points.Add(new Point(x, y));
				tempCupPoints.Add(new Point(x, y));
			}
			_cup.IsClosed = true;
			HideShowSelection(true, cup);
			// Leaves no tool active, so clicks draw nothing and no handle can be dragged until
			// SelectTool is called.
			_selectedTool = "";
		}

		/// <summary>
		/// Saves the annotations.
		/// </summary>
		/// <param name="img">The img.</param>
		/// <exception cref="Exception"></exception>
		public void SaveAnnotations(ImageDetails img)
		{
			try
			{
				// Writes a file only for images marked as edited; errors are logged and not
				// rethrown.
				if (img.IsEdited)
				{
					BitmapSource source = RenderVisualService.RenderToPNGImageSource(parentGrid as Visual);
					Bitmap bms = ImageUtil.BitmapImage2Bitmap(source);
					// The rendered grid is resized to the capture dimensions before it is saved.
					Bitmap bm = ReSizeImage.Resize(bms, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);

					if (!Directory.Exists(Environment.CurrentDirectory + @"\Annotations"))
					{
						Directory.CreateDirectory(Environment.CurrentDirectory + @"\Annotations");
					}

					// An existing annotation for the same image id is deleted before the new one
					// is saved.
					if (File.Exists(@"Annotations\" + img.ImageId.ToString() + ".jpeg"))
					{
						File.Delete(@"Annotations\" + img.ImageId.ToString() + ".jpeg");
					}

					using (var newBitmap = new Bitmap(bm.Width, bm.Height))
					{
						using (var gp = System.Drawing.Graphics.FromImage(newBitmap))
						{
							// Copies the resized image into a new bitmap, then disposes the
							// resized one and saves the copy under the image id.
							gp.DrawImage(bm, new System.Drawing.Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, bm.Width, bm.Height,
								GraphicsUnit.Pixel);
							bm.Dispose();
							bm = newBitmap;
							bm.Save("Annotations\\" + img.ImageId.ToString() + ".jpeg");
							bm.Dispose();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Glucoma Error : While saving Image", ex);
			}
		}

		/// <summary>
		/// Creates the mesh.
		/// </summary>
		/// <param name="ODImage">The od image.</param>
		/// <param name="DepthMap">The depth map.</param>
		public void CreateMesh(Bitmap ODImage, Bitmap DepthMap)
		{
			imageHeight = ODImage.Height;
			imageWidth = ODImage.Width;
			// Vertices are row-major with index x + y·width; the depth map must be at least as
			// large as ODImage or the indexing below goes out of range.
			Point3D[] vertices = GetDepthMap(DepthMap);
			GeometryModel3D geometryModel = new GeometryModel3D();
			MeshGeometry3D mesh = new MeshGeometry3D();
			int verticesx = 0;


			// Each grid cell becomes two triangles, (top-left, bottom-left, top-right) and
			// (top-right, bottom-left, bottom-right), with unshared positions. A 200×200 image
			// gives 199·199·6 = 237,606 positions.
			for (int i = 0; i < imageHeight - 1; i++)
			{
				for (int j = 0; j < imageWidth - 1; j++)
				{
					verticesx = (j) + (i * imageWidth);
					int bottomLeftvertices = (j) + ((i + 1) * imageWidth);

					int topRightvertices = (j + 1) + (i * imageWidth);
					int bottomRightvertices = (j + 1) + ((i + 1) * imageWidth);

					mesh.Positions.Add(vertices[verticesx]);
					mesh.Positions.Add(vertices[bottomLeftvertices]);
					mesh.Positions.Add(vertices[topRightvertices]);
					mesh.Positions.Add(vertices[topRightvertices]);
					mesh.Positions.Add(vertices[bottomLeftvertices]);
					mesh.Positions.Add(vertices[bottomRightvertices]);


				}
			}
			foreach (var item in mesh.Positions)
			{

				// Texture coordinates come from each vertex's X and Z, which are the pixel column
				// and row; Y holds the height.
				mesh.TextureCoordinates.Add(new Point(item.X, item.Z));

			}
			DiffuseMaterial texture = new DiffuseMaterial(new ImageBrush()
			{ ImageSource = ConvertToBitmapImage(ODImage) });

			geometryModel = new GeometryModel3D(mesh as Geometry3D, texture as Material);

			modelVisual = new ModelVisual3D();
			r = new Transform3DGroup();
			rx = new RotateTransform3D();
			ry = new RotateTransform3D();
			r.Children.Add(rx);
			r.Children.Add(ry);
			geometryModel.Transform = r;
			modelVisual.Content = geometryModel;
			// When the viewport has two children, the one at index 1 is the previous model and is
			// replaced, so repeated calls show one mesh; index 0 is kept.
			if (viewport.Children.Count == 2)
			{
				viewport.Children.RemoveAt(1);
			}
			viewport.Children.Add(modelVisual);
		}

		/// <summary>
		/// Gets the depth map.
		/// </summary>
		/// <param name="bm">The bm.</param>
		/// <returns></returns>
		private Point3D[] GetDepthMap(Bitmap bm)
		{
			System.Windows.Media.Media3D.Point3D[] vertices = new System.Windows.Media.Media3D.Point3D[bm.Width * bm.Height];
			int verticesArrayPointer = 0;

			for (int i = 0; i < bm.Height; i++)
			{
				for (int j = 0; j < bm.Width; j++)
				{
					// Height comes only from the green channel divided by InvZScale; the pixel row
					// becomes Z, so the surface lies in the X–Z plane.
					System.Windows.Media.Media3D.Point3D vect = new System.Windows.Media.Media3D.Point3D(j, bm.GetPixel(j, i).G / InvZScale, i);

					vertices[verticesArrayPointer] = vect;
					verticesArrayPointer++;
				}
			}
			return vertices;
		}

		#region 3D Rotation and conversion 
		/// <summary>
		/// Rotates the specified rotation.
		/// </summary>
		/// <param name="rotation">The rotation.</param>
		public void Rotate(RoatationType rotation)
		{
			if (rotation == RoatationType.X_Plus)
			{
				// Each call moves the angle by RotationStep and clamps it; with the defaults,
				// RotationX at 19.5 becomes 20, not 20.5.
				RotationX = Math.Min((double)MaxXAngle, RotationX + RotationStep);
				rx.Rotation = new AxisAngleRotation3D(new Vector3D(0, 0, 1), RotationX);
				rx.CenterY = 32;
			}
			else if (rotation == RoatationType.X_Minus)
			{

				RotationX = Math.Max((double)MinXAngle, RotationX - RotationStep);
				rx.CenterY = 32;
				rx.Rotation = new AxisAngleRotation3D(new Vector3D(0, 0, 1), RotationX);
			}
			else if (rotation == RoatationType.Y_Plus)
			{

				// Y_Plus decreases RotationY and Y_Minus increases it, both clamped to the Y
				// limits.
				RotationY = Math.Max((double)MinYAngle, RotationY - RotationStep);
				ry.CenterY = 32;
				ry.Rotation = new AxisAngleRotation3D(new Vector3D(1, 0, 0), RotationY);
			}
			else if (rotation == RoatationType.Y_Minus)
			{

				RotationY = Math.Min((double)MaxYAngle, RotationY + RotationStep);
				ry.CenterY = 32;
				ry.Rotation = new AxisAngleRotation3D(new Vector3D(1, 0, 0), RotationY);
			}

		}

		/// <summary>
		/// Converts the bitmap to bitmap image.
		/// </summary>
		/// <param name="bm">The bm.</param>
		/// <returns></returns>
		private BitmapImage ConvertToBitmapImage(Bitmap bm)
		{
			using (var memory = new MemoryStream())
			{
				// The bitmap is encoded as PNG into memory and decoded into a WPF BitmapImage.
				bm.Save(memory, ImageFormat.Png);
				memory.Position = 0;

				var bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = memory;
				// OnLoad makes EndInit read the whole stream, so the image stays usable after the
				// using block disposes the stream.
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();

				return bitmapImage;
			}
		}
		#endregion

		/// <summary>
		/// Scales a capture-image X into canvas units, the inverse of GetDiscPoint; with capture
		/// width 2400 shown 800 wide, 300 becomes 100.
		/// </summary>
		public int GetCanvasX(int X)
		{
			return Convert.ToInt32(X * (capturedimage.ActualWidth / ImageBuffers.CaptureWidth));
		}
		/// <summary>
		/// Y counterpart of GetCanvasX, using heights.
		/// </summary>
		public int GetCanvasY(int Y)
		{
			return Convert.ToInt32(Y * (capturedimage.ActualHeight / ImageBuffers.CaptureHeight));
		}
	}
}
