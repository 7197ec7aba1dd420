/*
 * Lets a user draw ellipse, arrow and text annotations on a canvas over a captured image, drag and
 * delete them, and return their position, size and rotation to the view model through IAnnotation.
 * It also hosts a LibVLC video player for reviewing recordings. PerformAction routes load, stop
 * and unload commands, a 100 ms DispatcherTimer copies playback time into the seek bar and labels,
 * buttons seek in small or large steps, and GetVideoFrame saves a snapshot. The three annotation
 * lists must stay in step with ImageCanvas.Children, because the detail getters read the lists and
 * not the canvas. selectedElement and adornerLayer together describe the one annotation currently
 * shown as selected. The DataContext is expected to be a ReviewVM, which DataContextUpdated links
 * back to this view.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.VM.ViewModels.EMR;
using LibVLCSharp.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Style = System.Windows.Style;
using TextBox = System.Windows.Controls.TextBox;
using Point = System.Windows.Point;
using Cursors = System.Windows.Input.Cursors;
using System.Windows.Interactivity;
using Media = LibVLCSharp.Shared.Media;
using MediaPlayer = LibVLCSharp.Shared.MediaPlayer;
using Path = System.IO.Path;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Interaction logic for Review.xaml
    /// </summary>
    public partial class Review : UserControl, IAnnotation
    {
        /// <summary>
        /// Each of these three lists holds the canvas children of one kind. GetTextDetails,
        /// GetArrowDetails and GetEllipseDetails read only these lists, so an element added to
        /// ImageCanvas without also being added here is drawn but never reported.
        /// </summary>
        private IList<TextBox> TextBoxControl = new ObservableCollection<TextBox>();
        private IList<Ellipse> EllipseControl = new ObservableCollection<Ellipse>();
        private IList<ArrowControl> ArrowControl = new ObservableCollection<ArrowControl>();
        /// <summary>
        /// Size of every new ellipse and arrow, and the starting and minimum width of a new text
        /// box. The 25 offsets in AddEllipseAt and AddArrowAt are half of this value, which centres
        /// the shape on the click.
        /// </summary>
        const double CircleWidth = 50;
        /// <summary>
        /// isDown is set when an annotation is pressed and cleared by StopDragging. isDragging
        /// becomes true only after the pointer passes the system drag threshold, so a plain click
        /// selects an element without nudging it.
        /// </summary>
        bool isDown;
        bool isDragging;
        /// <summary>
        /// True while a BorderAdorner is shown on selectedElement. The mouse-down handlers check it
        /// before removing that adorner.
        /// </summary>
        bool isSelected;
        /// <summary>
        /// Canvas position of the pressed element at the moment of the press. MainWindow_MouseMove
        /// combines it with startPoint to keep the grab offset constant while dragging.
        /// </summary>
        double originalLeft;
        double originalTop;
        Point startPoint;
        /// <summary>
        /// Name of the last tool passed to SelectionTool. Canvas1_OnMouseDown switches on it to
        /// decide which annotation a click creates, and the "visit" value keeps text-box focus in
        /// MainWindow_MouseLeftButtonDown.
        /// </summary>
        private String selectedTool;

        /// <summary>
        /// Adorner layer taken from the last element that was selected. It is reused later to find
        /// and remove that element's BorderAdorner.
        /// </summary>
        private AdornerLayer adornerLayer;
        private UIElement selectedElement;

        /// <summary>
        /// Assigned only in MainWindow_Loaded, so every repository delete and the report marking
        /// depend on Loaded having run first.
        /// </summary>
        private IReviewRepository reviewRepo;

        #region VLC_First
        /// <summary>
        /// Review Screen
        /// </summary>
        /// <remarks>
        /// Using the LibVLC library reads the projected video, extracts frame at current timestamp (image)
        /// Does annotation of arrow and text on image and saves on to disk
        /// </remarks>
        private readonly DispatcherTimer VideoPlayerTimer = new DispatcherTimer();
        /// <summary>
        /// Shared LibVLC instance, obtained once in the constructor. vlcMediaPlayer can be set to
        /// null by the "unloadVideo" action and is then recreated from libVLC by LoadVideo.
        /// </summary>
        private LibVLC libVLC;
        private MediaPlayer vlcMediaPlayer;
        /// <summary>
        /// While true, VideoPlayerTimer_Tick leaves the seek bar alone, and SeekBar_ValueChanged
        /// pushes the bar's value into the player instead.
        /// </summary>
        private bool isUserDraggingSeekBar = false;
        /// <summary>
        /// Set when playback ends or is stopped. PlayBtn_Click then reloads currentVideoPath
        /// instead of resuming, because a stopped LibVLC player cannot be resumed with Play alone.
        /// </summary>
        private bool isVideoEnded = false;
        /// <summary>
        /// Seek steps in milliseconds: 5000 for the fast back and forward buttons, 100 for the
        /// single-step buttons.
        /// </summary>
        private long backwardInterval = 5000;
        private long forwardInterval = 5000;
        private long backwardInterval_small = 100;
        private long forwardInterval_small = 100;
        /// <summary>
        /// Path of the last video loaded. It lets PlayBtn_Click and RestartVideo reload the same
        /// file after it ends or is stopped.
        /// </summary>
        private string currentVideoPath = string.Empty;
        /// <summary>
        /// Core.Initialize loads the native VLC libraries and must run before any LibVLC object or
        /// MediaPlayer is created. The timer is configured here but is started only by LoadVideo.
        /// </summary>
        public Review()
        {
            this.Loaded += MainWindow_Loaded;
            this.InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DataContextUpdated);
            Core.Initialize(); // Initialize VLC libraries
            libVLC = ImageToolsUtil.GetLibVLC();
            vlcMediaPlayer = new MediaPlayer(libVLC);
            vlcVideoView.MediaPlayer = vlcMediaPlayer;
            vlcMediaPlayer.EndReached += VlcMediaPlayer_EndReached;
            VideoPlayerTimer.Tick += VideoPlayerTimer_Tick;
            VideoPlayerTimer.Interval = TimeSpan.FromMilliseconds(100);  // Faster updates for pause sync
        }
        /// <summary>
        /// Registers this view as the ReviewVM's annotator so the view model can call the
        /// IAnnotation members. Setting DataContext to null, as MainWindow_Unloaded does, also
        /// raises this event, and the null check skips the assignment in that case.
        /// </summary>
        private void DataContextUpdated(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                (DataContext as ReviewVM).annotator = this;
            }
        }

        /// <summary>
        /// Detaching the DataContext breaks the link to ReviewVM before a forced garbage
        /// collection.
        /// </summary>
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContext = null;
            GC.Collect();
        }
        #endregion
        /// <summary>
        /// The repository and the mouse hooks are set up on Loaded rather than in the constructor.
        /// The canvas uses tunnelling Preview events so it sees a press on an annotation before the
        /// annotation itself does. The magnifier starts at zoom factor 0 until MagnifierZoomFactor
        /// is called.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.reviewRepo = Resolver.Resolve<IReviewRepository>();
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(MainWindow_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(MainWindow_MouseMove);
            this.MouseLeave += new MouseEventHandler(MainWindow_MouseLeave);
            ImageCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(MyCanvas_PreviewMouseLeftButtonDown);
            ImageCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(MyCanvas_PreviewMouseLeftButtonUp);
            Magnifier.ZoomFactor = 0;

        }
        /// <summary>
        /// Marking the preview event handled also marks the bubbling MouseLeftButtonUp that shares
        /// its event data, so MainWindow_MouseLeftButtonUp does not run a second time for the same
        /// release.
        /// </summary>
        private void MyCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }

        public void MagnifierZoomFactor(double factor)
        {
            Magnifier.ZoomFactor = factor;
        }

        private void StopDragging()
        {
            if (isDown)
            {
                isDown = isDragging = false;
            }
        }

        /// <summary>
        /// Moves the pressed element so the pointer keeps its original offset. For example, an
        /// element at left 100 pressed at x 120 has a 20-pixel grab offset, so when the mouse
        /// reaches x 200 the element's left becomes 200 - (120 - 100) = 180. The same calculation
        /// applies to the top.
        /// </summary>
        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDown)
            {
                if (!isDragging)
                {
                    if ((Math.Abs(e.GetPosition(ImageCanvas).X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                        (Math.Abs(e.GetPosition(ImageCanvas).Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
                        isDragging = true;
                }

                if (isDragging)
                {
                    Point position = Mouse.GetPosition(ImageCanvas);
                    Canvas.SetTop(selectedElement, position.Y - (startPoint.Y - originalTop));
                    Canvas.SetLeft(selectedElement, position.X - (startPoint.X - originalLeft));
                }
            }
        }

        /// <summary>
        /// Clears any previous selection first, then selects whatever child of the canvas was
        /// pressed. GetAdorners returns null for an element with no adorner, which is why it is
        /// checked before indexing.
        /// </summary>
        private void MyCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isSelected)
                {
                    isSelected = false;
                    if (selectedElement != null)
                    {
                        if (adornerLayer?.GetAdorners(selectedElement) != null)
                            adornerLayer.Remove(adornerLayer?.GetAdorners(selectedElement)[0]);

                        selectedElement = null;
                    }
                }
                // A press on the bare canvas leaves the event unhandled so it keeps routing, which
                // is how a click with a drawing tool reaches Canvas1_OnMouseDown. A press on an
                // annotation is handled here, so no new annotation is created on top of it.
                if (e.Source != ImageCanvas)
                {
                    isDown = true;
                    startPoint = e.GetPosition(ImageCanvas);
                    selectedElement = e.Source as UIElement;
                    originalLeft = Canvas.GetLeft(selectedElement);
                    originalTop = Canvas.GetTop(selectedElement);
                    adornerLayer = AdornerLayer.GetAdornerLayer(selectedElement);
                    // The adorner layer is looked up per element because the element's visual
                    // ancestors decide which layer serves it.
                    adornerLayer.Add(new BorderAdorner(selectedElement));
                    isSelected = true;
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Logger.LogError("Error during mouse down event", ex);
            }
        }

        /// <summary>
        /// Releasing the button or leaving the control both end a drag. Without this, a drag could
        /// resume when the pointer comes back with the button already up.
        /// </summary>
        private void MainWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }

        private void MainWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }

        /// <summary>
        /// Runs for presses that the canvas preview handler did not handle. Unlike the canvas
        /// handler, it indexes GetAdorners without a null check, so a missing adorner raises an
        /// exception that the catch block logs.
        /// </summary>
        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isSelected)
                {
                    isSelected = false;
                    if (selectedElement != null)
                    {
                        adornerLayer.Remove(adornerLayer.GetAdorners(selectedElement)[0]);
                        selectedElement = null;
                    }
                }
                // Outside the "visit" tool, a text box that has keyboard focus is made
                // non-focusable and focus moves to the control. The box becomes editable again
                // only through Text_MouseDoubleClick, which restores Focusable.
                if (selectedTool != "visit")
                {
                    TextBox focused = Keyboard.FocusedElement as TextBox;

                    if (focused != null)
                    {
                        focused.Focusable = false;
                        uc.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in mouse down event", ex);
            }
        }
        /// <summary>
        /// Ellipses created here get no Tag, so every id check treats them as new and unsaved. For
        /// example, a click at (200, 150) places the 50-wide circle at left 175, top 125, which
        /// centres it on the click.
        /// </summary>
        private void AddEllipseAt(Canvas canv, Point pt, Brush brush)
        {
            Ellipse e = new Ellipse();
            e.Stroke = brush;
            e.Fill = Brushes.Transparent;
            e.Width = CircleWidth;
            e.Height = CircleWidth;

            Canvas.SetLeft(e, pt.X - (25));
            Canvas.SetTop(e, pt.Y - (25));

            canv.Children.Add(e);
            EllipseControl.Add(e);
        }
        /// <summary>
        /// The arrow's left edge sits on the click point and it is centred only vertically. Like
        /// new ellipses, it has no Tag and therefore counts as unsaved.
        /// </summary>
        private void AddArrowAt(Canvas canv, Point pt)
        {
            ArrowControl a = new ArrowControl();
            a.Height = CircleWidth;
            a.Width = CircleWidth;
            Canvas.SetLeft(a, pt.X);
            Canvas.SetTop(a, pt.Y - (25));

            canv.Children.Add(a);

            ArrowControl.Add(a);
        }
        /// <summary>
        /// A new text box becomes the selected element at once and shows a BorderAdorner, so it can
        /// be dragged straight away. Its context menu offers cut, copy, paste and a localized
        /// delete entry that calls DeleteSelectedPoint for this box. Text is limited to 25
        /// characters, and the box has no Tag until it is stored.
        /// </summary>
        private void AddTextAt(Canvas myCanvas, Point tp)
        {
            selectedElement = null;
            TextBox t = new TextBox();
            Canvas.SetTop(t, tp.Y);
            Canvas.SetLeft(t, tp.X);
            t.TextWrapping = TextWrapping.Wrap;
            t.AcceptsReturn = true;
            t.MaxLength = 25;
            t.Height = 30;
            t.Width = CircleWidth;
            t.MinHeight = 30;
            t.MinWidth = CircleWidth;
            t.Foreground = Brushes.Black;
            t.CaretBrush = Brushes.Black;
            t.Cursor = Cursors.Arrow;
            Style style = FindResource("AnnotationTextBoxStyle") as Style;
            selectedElement = t;
            t.Style = style;
            t.PreviewMouseDoubleClick += new MouseButtonEventHandler(Text_MouseDoubleClick);
            //for delete drawing on context menu
            System.Windows.Controls.ContextMenu cmenu = new System.Windows.Controls.ContextMenu();
            t.ContextMenu = cmenu;
            MenuItem item = new MenuItem();
            item.Command = ApplicationCommands.Cut;
            cmenu.Items.Add(item);
            item = new MenuItem();
            item.Command = ApplicationCommands.Copy;
            cmenu.Items.Add(item);
            item = new MenuItem();
            item.Command = ApplicationCommands.Paste;
            cmenu.Items.Add(item);
            item = new MenuItem();
            item.Header = Localizer.GetText("DELETE_DRAWING");
            item.Click += (x, y) => DeleteSelectedPoint(t);
            cmenu.Items.Add(item);
            myCanvas.Children.Add(t);
            TextBoxControl.Add(t);
            adornerLayer = AdornerLayer.GetAdornerLayer(selectedElement);
            adornerLayer.Add(new BorderAdorner(selectedElement));
            isSelected = true;
        }
        /// <summary>
        /// Acts on selectedElement rather than on sender. This works because the canvas preview
        /// handler has already made the double-clicked box the selected element.
        /// </summary>
        private void Text_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            selectedElement.Focusable = true;
            selectedElement.Focus();
        }
        /// <summary>
        /// After zooming, any selection adorner is removed and the selection cleared. Errors during
        /// removal are logged and not rethrown.
        /// </summary>
        public void ZoomOut()
        {
            imagepane.ZoomOut();
            try
            {
                if (selectedElement != null)
                {
                    adornerLayer.Remove(adornerLayer?.GetAdorners(selectedElement)[0]);
                    selectedElement = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error on zoomout in review screen", ex);
            }
        }
        /// <summary>
        /// Mirrors ZoomOut: it zooms in, then removes the selection adorner and clears the
        /// selection.
        /// </summary>
        public void ZoomIn()
        {
            imagepane.ZoomIn();
            try
            {
                if (selectedElement != null)
                {
                    adornerLayer.Remove(adornerLayer?.GetAdorners(selectedElement)[0]);
                    selectedElement = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error on zoomin in review screen", ex);
            }
        }
        /// <summary>
        /// Passes the displayed image's rendered size so the pane can fit the whole picture.
        /// </summary>
        public void ShowOriginalImage()
        {
            imagepane.ShowFullImage(capturedimage.ActualWidth, capturedimage.ActualHeight);
        }
        /// <summary>
        /// Resets the image view and removes every annotation from the canvas and the lists,
        /// without touching stored records.
        /// </summary>
        public void Reset()
        {
            imagepane.Reset();
            ClearAllCanvasChildren();
        }
        /// <summary>
        /// For each canvas child that has a positive id in its Tag, the stored record is deleted
        /// through the repository. The child is also removed from its list, but it stays on
        /// ImageCanvas until ClearAllCanvasChildren runs. Matching is on the runtime type name, so
        /// a child whose type is named differently is skipped. The loop is safe because it iterates
        /// Children while removing only from the separate lists.
        /// </summary>
        void IAnnotation.ClearAllAnnotations()
        {
            foreach (var child in ImageCanvas.Children)
            {
                //textbox delete from database
                if (child != null)
                {
                    string childObjectType = child.GetType().Name;
                    switch (childObjectType)
                    {
                        case "TextBox":
                            TextBox temptextbox = child as TextBox;
                            var tetbval = temptextbox.Tag != null ? Convert.ToInt32(temptextbox.Tag) : 0;
                            if (tetbval > 0)
                            {
                                reviewRepo.DeleteText(Convert.ToInt32(temptextbox.Tag));
                            }
                            TextBoxControl.Remove(temptextbox);
                            break;

                        case "Ellipse":
                            Ellipse tempellipse = child as Ellipse;
                            var telpval = tempellipse.Tag != null ? Convert.ToInt32(tempellipse.Tag) : 0;
                            if (telpval > 0)
                            {
                                reviewRepo.DeleteEllipse(Convert.ToInt32(tempellipse.Tag));
                            }
                            EllipseControl.Remove(tempellipse);
                            break;

                        case "ArrowControl":
                            ArrowControl tempArrow = child as ArrowControl;
                            var tearval = tempArrow.Tag != null ? Convert.ToInt32(tempArrow.Tag) : 0;
                            if (tearval > 0)
                            {
                                reviewRepo.DeleteArrow(Convert.ToInt32(tempArrow.Tag));
                            }
                            ArrowControl.Remove(tempArrow);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Empties the canvas and all three lists together, so the lists stay in step with the
        /// canvas. It makes no repository calls.
        /// </summary>
        private void ClearAllCanvasChildren()
        {
            try
            {
                ImageCanvas.Children.Clear();
                TextBoxControl.Clear();
                EllipseControl.Clear();
                ArrowControl.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, ex);
            }
        }
        /// <summary>
        /// A null or empty tool name is ignored and the current tool is kept. "show" and "hide"
        /// also drop the current selection adorner.
        /// </summary>
        public void SelectionTool(string selection)
        {
            try
            {
                if (!string.IsNullOrEmpty(selection))
                {
                    selectedTool = selection;
                    imagepane.SelectedTool(selection);
                    if (selection == "show" || selection == "hide")
                    {
                        if (selectedElement != null)
                        {
                            adornerLayer.Remove(adornerLayer?.GetAdorners(selectedElement)[0]);
                            selectedElement = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, ex);
            }
        }
        /// <summary>
        /// Any button other than the right one creates the annotation for the current tool at the
        /// click point, then GetSelectionTool informs the view model. Tools other than ellipse,
        /// arrow and text create nothing. A right click with a selection opens a one-item menu that
        /// deletes that element. Focus returns to the control in every case.
        /// </summary>
        private void Canvas1_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton.ToString() != "Right")
            {
                System.Windows.Point currentPoint = e.GetPosition(ImageCanvas);
                switch (selectedTool)
                {
                    case "ellipse":
                        AddEllipseAt(ImageCanvas, currentPoint, FindResource("DarkPrimaryColor") as Brush); break;
                    case "arrow":
                        AddArrowAt(ImageCanvas, currentPoint); break;
                    case "text":
                        AddTextAt(ImageCanvas, currentPoint); break;
                }
                GetSelectionTool(selectedTool);
            }
            else if (selectedElement != null) //for delete drawing on right click
            {
                var item = new MenuItem();
                item.Click += (x, s) => DeleteSelectedPoint(selectedElement);
                item.Header = Localizer.GetText("DELETE_DRAWING");
                var cmenu = new System.Windows.Controls.ContextMenu();
                cmenu.Items.Add(item);
                cmenu.IsOpen = true;
            }
            uc.Focus();
        }

        /// <summary>
        /// Builds a snapshot of each tracked text box: its text, canvas position, rendered size and
        /// rotation. TextID is 0 for boxes that have no Tag yet, which marks them as new.
        /// GetAngleOfControl is called once per field, and each call returns the same tuple.
        /// </summary>
        List<TextAnnotationElements> IAnnotation.GetTextDetails()
        {
            List<TextAnnotationElements> TextValues = new List<TextAnnotationElements>();
            if (TextBoxControl != null && TextBoxControl.Count > 0)
            {
                // Get the default view of collection.
                CollectionViewSource.GetDefaultView(TextBoxControl).Refresh();
                foreach (TextBox item in TextBoxControl)
                {
                    TextValues.Add(new TextAnnotationElements
                    {
                        Text = item.Text,
                        PositionTop = Canvas.GetTop(item),
                        PositionLeft = Canvas.GetLeft(item),
                        Height = item.ActualHeight,
                        Width = item.ActualWidth,
                        Angle = GetAngleOfControl(item).Item1,
                        CenterX = GetAngleOfControl(item).Item2,
                        CenterY = GetAngleOfControl(item).Item3,
                        TextID = item.Tag == null ? 0 : Convert.ToInt32(item.Tag)

                    });
                }
            }
            return TextValues;
        }

        /// <summary>
        /// Same snapshot as GetTextDetails, but for arrows. ArrowID is 0 for arrows that have not
        /// been stored yet.
        /// </summary>
        List<ArrowAnnotationElements> IAnnotation.GetArrowDetails()
        {
            List<ArrowAnnotationElements> Arrows = new List<ArrowAnnotationElements>();
            if (ArrowControl != null && ArrowControl.Count > 0)
            {
                // Get the default view of collection.
                CollectionViewSource.GetDefaultView(ArrowControl).Refresh();
                foreach (ArrowControl item in ArrowControl)
                {
                    Arrows.Add(new ArrowAnnotationElements
                    {
                        PositionTop = Canvas.GetTop(item),
                        PositionLeft = Canvas.GetLeft(item),
                        Height = item.ActualHeight,
                        Width = item.ActualWidth,
                        Angle = GetAngleOfControl(item).Item1,
                        CenterX = GetAngleOfControl(item).Item2,
                        CenterY = GetAngleOfControl(item).Item3,
                        ArrowID = item.Tag == null ? 0 : Convert.ToInt32(item.Tag)
                    });
                }
            }
            return Arrows;
        }
        /// <summary>
        /// Same snapshot for ellipses, with EllipseID 0 for unsaved ones. Width and Height are the
        /// rendered ActualWidth and ActualHeight, so an element that has not been laid out yet
        /// reports 0.
        /// </summary>
        List<EllipseAnnotationElements> IAnnotation.GetEllipseDetails()
        {
            List<EllipseAnnotationElements> Ellipses = new List<EllipseAnnotationElements>();
            if (EllipseControl != null && EllipseControl.Count > 0)
            {
                // Get the default view of collection.
                CollectionViewSource.GetDefaultView(EllipseControl).Refresh();
                foreach (Ellipse item in EllipseControl)
                {
                    Ellipses.Add(new EllipseAnnotationElements
                    {
                        PositionTop = Canvas.GetTop(item),
                        PositionLeft = Canvas.GetLeft(item),
                        Height = item.ActualHeight,
                        Width = item.ActualWidth,
                        Angle = GetAngleOfControl(item).Item1,
                        CenterX = GetAngleOfControl(item).Item2,
                        CenterY = GetAngleOfControl(item).Item3,
                        EllipseID = item.Tag == null ? 0 : Convert.ToInt32(item.Tag)
                    });
                }
            }
            return Ellipses;
        }
        /// <summary>
        /// Only a RotateTransform is recognised. No transform, or any other transform type, yields
        /// (0, 0, 0), meaning no rotation around the element's origin.
        /// </summary>
        private Tuple<double, double, double> GetAngleOfControl(UIElement item)
        {
            RotateTransform target = item?.RenderTransform as RotateTransform;
            if (target != null) return Tuple.Create(target.Angle, target.CenterX, target.CenterY);
            return Tuple.Create<double, double, double>(0, 0, 0);
        }
        /// <summary>
        /// Only the list is cleared here, not the canvas. Text boxes already on the canvas stay
        /// visible but are no longer reported unless ClearAllCanvasChildren ran first.
        /// UpdateTextAnnotations catches per-item errors, so one bad entry does not stop the rest.
        /// </summary>
        public void DrawTextBoxes(List<TextAnnotationElements> TextBoxValues)
        {
            try
            {
                TextBoxControl.Clear();
                foreach (var t in TextBoxValues)
                {
                    UpdateTextAnnotations(t);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while drawing text box", ex);
            }
        }
        /// <summary>
        /// Rebuilds the tracked ellipses from stored values. It follows the same list-only clearing
        /// rule as DrawTextBoxes.
        /// </summary>
        public void DrawEllipses(List<EllipseAnnotationElements> EllipseValues)
        {
            try
            {
                EllipseControl.Clear();
                foreach (var ell in EllipseValues)
                {
                    UpdateEllipseAnnotations(ell);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while drawing ellipse", ex);
            }
        }
        /// <summary>
        /// Rebuilds the tracked arrows from stored values. It follows the same list-only clearing
        /// rule as DrawTextBoxes.
        /// </summary>
        public void DrawArrows(List<ArrowAnnotationElements> ArrowValues)
        {
            try
            {
                ArrowControl.Clear();
                foreach (var a in ArrowValues)
                {
                    UpdateArrowAnnotations(a);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while drawing arrows", ex);
            }
        }
        /// <summary>
        /// The stored id goes into Tag so a later delete reaches the repository record. The saved
        /// angle and centre are restored as a RotateTransform.
        /// </summary>
        private void UpdateArrowAnnotations(ArrowAnnotationElements value)
        {
            try
            {
                ArrowControl a = new ArrowControl();
                a.Height = value.Height;
                a.Width = value.Width;
                a.Tag = value.ArrowID;
                Canvas.SetLeft(a, value.PositionLeft);
                Canvas.SetTop(a, value.PositionTop);
                ImageCanvas.Children.Add(a);

                ArrowControl.Add(a);
                a.RenderTransform = new RotateTransform(value.Angle, value.CenterX, value.CenterY);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating arrow annotations", ex);
            }
        }
        /// <summary>
        /// Recreates a stored ellipse with its saved size, position, id and rotation. The stroke
        /// brush comes from the same resource AddEllipseAt uses.
        /// </summary>
        private void UpdateEllipseAnnotations(EllipseAnnotationElements value)
        {
            try
            {
                Ellipse e = new Ellipse();
                e.Stroke = FindResource("DarkPrimaryColor") as Brush;
                e.Fill = Brushes.Transparent;
                e.Width = value.Width;
                e.Height = value.Height;
                e.Tag = value.EllipseID;
                Canvas.SetLeft(e, value.PositionLeft);
                Canvas.SetTop(e, value.PositionTop);
                ImageCanvas.Children.Add(e);

                EllipseControl.Add(e);
                e.RenderTransform = new RotateTransform(value.Angle, value.CenterX, value.CenterY);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating ellipse annotation", ex);
            }
        }
        /// <summary>
        /// Recreates a stored text box the same way AddTextAt builds a new one, plus the saved
        /// text, size, id and rotation. Unlike AddTextAt, it sets no MaxLength and does not select
        /// the new box.
        /// </summary>
        private void UpdateTextAnnotations(TextAnnotationElements TextValue)
        {
            try
            {
                TextBox t = new TextBox();
                t.Tag = TextValue.TextID;
                Canvas.SetTop(t, TextValue.PositionTop);
                Canvas.SetLeft(t, TextValue.PositionLeft);
                t.TextWrapping = TextWrapping.Wrap;
                t.Text = TextValue.Text;
                t.AcceptsReturn = true;
                t.Height = TextValue.Height;
                t.Width = TextValue.Width;
                t.MinHeight = 30;
                t.MinWidth = CircleWidth;
                t.PreviewMouseDoubleClick += new MouseButtonEventHandler(Text_MouseDoubleClick);
                t.Cursor = Cursors.Arrow;
                t.CaretBrush = Brushes.Black;
                t.Foreground = Brushes.Black; Style style = FindResource("AnnotationTextBoxStyle") as Style;
                t.Style = style;
                //for delete drawing on context menu
                var cmenu = new System.Windows.Controls.ContextMenu();
                t.ContextMenu = cmenu;
                MenuItem item = new MenuItem();
                item.Command = ApplicationCommands.Cut;
                cmenu.Items.Add(item);
                item = new MenuItem();
                item.Command = ApplicationCommands.Copy;
                cmenu.Items.Add(item);
                item = new MenuItem();
                item.Command = ApplicationCommands.Paste;
                cmenu.Items.Add(item);
                item = new MenuItem();
                item.Header = Localizer.GetText("DELETE_DRAWING");
                item.Click += (e, s) => DeleteSelectedPoint(t);
                cmenu.Items.Add(item);
                ImageCanvas.Children.Add(t);
                TextBoxControl.Add(t);
                t.RenderTransform = new RotateTransform(TextValue.Angle, TextValue.CenterX, TextValue.CenterY);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating text annotation", ex);
            }
        }
        /// <summary>
        /// If the element's Tag holds a positive id, the stored record is deleted first. The
        /// element is then removed from its list and from the canvas, the selection is cleared, and
        /// the view model switches to the "pan" tool. A null element only shows a desktop alert
        /// asking the user to select a control.
        /// </summary>
        private void DeleteSelectedPoint(UIElement item)
        {
            if (item != null)
            {
                //textbox delete from database
                string childObjectType = item.GetType().Name;
                switch (childObjectType)
                {
                    case "TextBox":
                        TextBox temptextbox = item as TextBox;
                        var tetbval = temptextbox.Tag != null ? Convert.ToInt32(temptextbox.Tag) : 0;
                        if (tetbval > 0)
                        {
                            reviewRepo.DeleteText(Convert.ToInt32(temptextbox.Tag));
                        }
                        TextBoxControl.Remove(temptextbox);
                        break;

                    case "Ellipse":
                        Ellipse tempellipse = item as Ellipse;
                        var telpval = tempellipse.Tag != null ? Convert.ToInt32(tempellipse.Tag) : 0;
                        if (telpval > 0)
                        {
                            reviewRepo.DeleteEllipse(Convert.ToInt32(tempellipse.Tag));
                        }
                        EllipseControl.Remove(tempellipse);
                        break;

                    case "ArrowControl":
                        ArrowControl tempArrow = item as ArrowControl;
                        var tearval = tempArrow.Tag != null ? Convert.ToInt32(tempArrow.Tag) : 0;
                        if (tearval > 0)
                        {
                            reviewRepo.DeleteArrow(Convert.ToInt32(tempArrow.Tag));
                        }
                        ArrowControl.Remove(tempArrow);
                        break;
                }
                ImageCanvas.Children.Remove(item);
                selectedElement = null;
                (this.DataContext as ReviewVM).SelectTool("pan");
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("SELECT_THE_CONTROL"), "");
            }
        }
        /// <summary>
        /// Scrolling and focusing are deferred to Background priority so the list has generated the
        /// item container first. If the container still does not exist, ContainerFromIndex returns
        /// something other than a ListBoxItem and the action returns without focusing.
        /// </summary>
        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Action _focusAction = () =>
                {
                    images.ScrollIntoView(images.SelectedItem);
                    int index = images.SelectedIndex;
                    if (index != -1)
                    {
                        if (images.ItemContainerGenerator.ContainerFromIndex(index) is not ListBoxItem c) return;
                        c.Focus();
                    }
                };
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, _focusAction);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while selecting an image", ex);
            }
        }
        /// <summary>
        /// The clicked CheckBox's DataContext is the ImageDetails row. The repository marks that
        /// image, then the view model is told to refresh its report state.
        /// </summary>
        private void AddInReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                reviewRepo.MarkImageForReport((ImageDetails)(sender as CheckBox).DataContext);
                (this.DataContext as ReviewVM).MarkForReportUpdation();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while marking image for report", ex);
            }
        }
        /// <summary>
        /// Only the three drawing tools put the view model into its "annotation" mode.
        /// </summary>
        public void GetSelectionTool(string tool)
        {
            if (tool == "ellipse" || tool == "arrow" || tool == "text")
            {
                (this.DataContext as ReviewVM).AnnotateImage("annotation");
            }
        }
        /// <summary>
        /// Returns true only when an element is selected and it still carries an adorner in the
        /// stored layer. The inner check repeats the outer one, so the result depends on that
        /// single condition.
        /// </summary>
        public bool IsAnnotationSelected()
        {
            if (selectedElement != null)
            {
                if (adornerLayer?.GetAdorners(selectedElement) != null)
                {
                    if (adornerLayer?.GetAdorners(selectedElement) != null)
                        return true;

                    return false;

                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Deletes the selected element only if it still shows its adorner. In all cases the
        /// selection is cleared and SetPanSelect is queued.
        /// </summary>
        public void DeleteSelectedAnnotation()
        {
            if (selectedElement != null)
            {
                if (adornerLayer?.GetAdorners(selectedElement) != null)
                {
                    DeleteSelectedPoint(selectedElement);
                }
                selectedElement = null;
                SetPanSelect();
            }
        }
        /// <summary>
        /// Queues PanSelection on the dispatcher at Background priority, so it runs after pending
        /// input and render work.
        /// </summary>
        public void SetPanSelect()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SimpleDelegate(PanSelection));
        }

        /// <summary>
        /// Parameterless delegate type, used so plain methods can be passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void SimpleDelegate();
        private void PanSelection()
        {
        }
        public void ResetImageView()
        {
            imagepane.Reset();
        }
        /// <summary>
        /// Queues DoFocus at Background priority, but only when value is true.
        /// </summary>
        public void FocusPopupText(bool value)
        {

            if (value == true)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SimpleDelegate(DoFocus));
            }
        }
        private void DoFocus()
        {

        }

        /// <summary>
        /// Marking the tunnelling wheel event handled stops routed wheel events from reaching any
        /// element inside this control.
        /// </summary>
        private void uc_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error on mouse preview wheel", ex);
            }
        }
        /// <summary>
        /// Same removal as ZoomIn and ZoomOut, but it checks GetAdorners for null before indexing.
        /// Errors are logged.
        /// </summary>
        public void ClearAdorner()
        {
            try
            {
                if (selectedElement != null)
                {
                    var adorners = this.adornerLayer.GetAdorners(selectedElement);
                    if (adorners != null)
                    {
                        this.adornerLayer.Remove(adorners[0]);
                    }
                    selectedElement = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error on clearing adorner", ex);
            }
        }
        public void SetBusyIndicator(bool value)
        {
        }
        /// <summary>
        /// Arrow-key presses are swallowed here so they do not move selection or scroll. Because of
        /// operator precedence, Down is checked together with IsDown, while Up, Left and Right are
        /// swallowed regardless of key state.
        /// </summary>
        private void ThumbnailFilters_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.IsDown && e.Key == Key.Down) || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = true;

        }

        /// <summary>
        /// Explicit interface entry point that forwards to the private method of the same name.
        /// </summary>
        void IAnnotation.ClearAllCanvasChildren()
        {
            ClearAllCanvasChildren();
        }

        /// <summary>
        /// The pan and zoom are reset so the render captures the whole image. The laterality label
        /// is shown only during rendering, so it appears in the saved file but not on screen
        /// afterwards. The size starts at the capture dimensions and InitImageSizeForResolution may
        /// change it for the chosen resolution. The resized bitmap is then written to location.
        /// Errors are logged.
        /// </summary>
        void IAnnotation.SaveAs(string imgResolution, string location)
        {
            try
            {
                int width = ImageBuffers.CaptureWidth;
                int height = ImageBuffers.CaptureHeight;
                this.imagepane.Reset();
                this.LateralityLabel.Visibility = Visibility.Visible;
                Bitmap targetImage = ImageUtil.BitmapImage2Bitmap(RenderVisualService.RenderToPNGImageSource(this.parentGrid));
                ImageUtil.InitImageSizeForResolution(imgResolution, ref width, ref height);
                targetImage = ReSizeImage.Resize(targetImage, width, height);
                targetImage.Save(location);
                this.LateralityLabel.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while downloading image from review screen", ex);
            }
        }

        /// <summary>
        /// Produces the same rendered and resized bitmap as SaveAs, but without the laterality
        /// label and without writing a file. Exceptions propagate to the caller.
        /// </summary>
        public Bitmap GetEditedImage(string imgResolution)
        {
            int width = ImageBuffers.CaptureWidth;
            int height = ImageBuffers.CaptureHeight;
            this.imagepane.Reset();
            Bitmap editedImage = ImageUtil.BitmapImage2Bitmap(RenderVisualService.RenderToPNGImageSource(this.parentGrid));
            ImageUtil.InitImageSizeForResolution(imgResolution, ref width, ref height);
            editedImage = ReSizeImage.Resize(editedImage, width, height);
            return editedImage;
        }
        /// <summary>
        /// Swallowing Space stops it from activating focused buttons or other controls on this
        /// screen.
        /// </summary>
        private void Review_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The action string selects the behaviour. "loadVideo" expects the file path in data.
        /// "stopVideo" only stops playback. "stopVideoPlaying" also stops the position timer. An
        /// unknown action does nothing except the final focus request. After every action, focus on
        /// the video view is queued on the application dispatcher.
        /// </summary>
        public async void PerformAction(string action, object data)
        {
            try
            {
                switch (action)
                {
                    case "loadVideo":
                        LoadVideo(data.ToString()); break;
                    case "stopVideo":
                        StopVideoPlaying(); break;
                    case "stopVideoPlaying":
                        StopVideoPlaying();
                        UnloadVideo(); break;
                    case "unloadVideo":
                        try
                        {
                            if (vlcMediaPlayer == null)
                            {
                                Logger.LogInfo("Video player already null, skipping unload");
                                break;
                            }

                            // Unsubscribing first means an end-of-media event that arrives during
                            // disposal cannot run VlcMediaPlayer_EndReached against a player that
                            // is being disposed.
                            vlcMediaPlayer.EndReached -= VlcMediaPlayer_EndReached;

                            if (vlcMediaPlayer.IsPlaying)
                            {
                                vlcMediaPlayer.Pause();
                                // This pause blocks the UI thread for 200 ms so the player can
                                // settle before it is released.
                                Thread.Sleep(200);
                                Logger.LogInfo("Video is paused");
                            }

                            // Local copies keep the player and its media reachable for the
                            // background disposal after the field is cleared. The timer, stop and
                            // seek paths that check for null then see no player.
                            var playerToDispose = vlcMediaPlayer;
                            var mediaToDispose = vlcMediaPlayer.Media;
                            vlcMediaPlayer = null; // null first so nothing else accesses it

                            // Disposal runs on a worker thread so the UI stays responsive while
                            // native resources are released. Errors there are logged inside the
                            // task.
                            Task.Run(() =>
                            {
                                try
                                {
                                    mediaToDispose?.Dispose();
                                    playerToDispose?.Dispose();
                                    Logger.LogInfo("Video player dispose complete");
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogError("Error during VLC dispose", ex);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("Error during dispose of video player", ex);
                        }
                        break;
                }
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    vlcVideoView.Focus();
                });
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while performing action in review: " + action, ex);
            }
        }

        /// <summary>
        /// StopBtn_Click is reused with null arguments, so stopping from code and from the button
        /// behave the same way.
        /// </summary>
        private void StopVideoPlaying()
        {
            try
            {
                if (vlcMediaPlayer != null)
                {
                    StopBtn_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while stopping video", ex);
            }
        }

        /// <summary>
        /// Runs every 100 ms on the UI thread. It does nothing while no player exists, while the
        /// length is still unknown (0), or while the user is dragging the seek bar.
        /// </summary>
        private void VideoPlayerTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (vlcMediaPlayer == null)
                    return;

                if (vlcMediaPlayer.Length > 0 && !isUserDraggingSeekBar)
                {
                    SeekBar.Maximum = vlcMediaPlayer.Length;
                    SeekBar.Value = vlcMediaPlayer.Time;

                    TimeSpan videoDuration = TimeSpan.FromMilliseconds(vlcMediaPlayer.Time);
                    TimeSpan videoLength = TimeSpan.FromMilliseconds(vlcMediaPlayer.Length);
                    // Hours are not shown, and the fields are not zero-padded. For example, a time
                    // of 65,432 ms gives Minutes 1, Seconds 5 and Milliseconds 432, so the label
                    // reads "1:5:432". Rounding an integer millisecond count to two decimals
                    // leaves it unchanged.
                    StatusLbl.Text = String.Format("{0}:{1}:{2}", videoDuration.Minutes, videoDuration.Seconds,
                        Math.Round(Convert.ToDecimal(videoDuration.Milliseconds), 2));

                    DurationLbl.Text = String.Format("{0}:{1}:00", videoLength.Minutes, videoLength.Seconds);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during update of video player details while playing", ex);
            }
        }

        /// <summary>
        /// A player is created first if "unloadVideo" released the previous one. A new Media is
        /// built for every load. After Play, the method waits 500 ms, rewinds to 0 and pauses, so a
        /// loaded video sits paused on its first frame with the timer running. An empty path does
        /// nothing.
        /// </summary>
        private void LoadVideo(string videoPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(videoPath))
                {
                    if (vlcMediaPlayer == null)
                    {
                        vlcMediaPlayer = new MediaPlayer(libVLC);
                        vlcVideoView.MediaPlayer = vlcMediaPlayer;
                        vlcMediaPlayer.EndReached += VlcMediaPlayer_EndReached;
                    }
                    currentVideoPath = videoPath; //set for replay or restart

                    Media media = new(libVLC, new Uri(videoPath));
                    vlcMediaPlayer.Media = media;
                    vlcMediaPlayer.Play(media);
                    VideoPlayerTimer.Start();
                    isVideoEnded = false;
                    Thread.Sleep(500); //add delay for stablization
                    vlcMediaPlayer.Time = 0;
                    PauseBtn_Click(null, null);
                    var f = vlcMediaPlayer.Fps;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading video", ex);
            }
        }

        /// <summary>
        /// Stops only the position timer. The player and its media are left as they are.
        /// </summary>
        private void UnloadVideo()
        {
            if (VideoPlayerTimer != null && VideoPlayerTimer.IsEnabled)
            {
                VideoPlayerTimer.Stop();
            }
        }

        /// <summary>
        /// After the end or a stop, the video is reloaded from currentVideoPath, which leaves it
        /// paused at the start. In that case the view model is not told to switch to the playing
        /// state. Otherwise playback resumes and the view model updates which player buttons are
        /// visible.
        /// </summary>
        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (isVideoEnded)
            {
                isVideoEnded = false;
                LoadVideo(currentVideoPath);
                return;
            }

            vlcMediaPlayer.Play();

            // Notify ReviewVM to toggle button visibility
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            (this.DataContext as ReviewVM).SelectTool("videoPlayerPlay")));
        }

        /// <summary>
        /// The view model is notified through the dispatcher. This lets LoadVideo and
        /// VlcMediaPlayer_EndReached call this method too.
        /// </summary>
        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            vlcMediaPlayer.Pause();

            // Notify ReviewVM to toggle button visibility
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            (this.DataContext as ReviewVM).SelectTool("videoPlayerPause")));

        }

        /// <summary>
        /// Jumps back 5 s and clamps at the start. For example, at 8000 ms the target is 3000,
        /// which is positive, so the player jumps there. At 3000 ms the target is -2000, and since
        /// 3000 is below 5000 the time becomes 0.
        /// </summary>
        private void BackBtnFast_Click(object sender, RoutedEventArgs e)
        {
            var seekToTime = vlcMediaPlayer.Time - backwardInterval; //back 5000 ms
            if (seekToTime > 0) vlcMediaPlayer.Time = seekToTime; //else set to zero
            else if (vlcMediaPlayer.Time < backwardInterval)
            {
                vlcMediaPlayer.Time = 0;
            }
            vlcVideoView.Focus();
        }

        /// <summary>
        /// Same clamping as BackBtnFast_Click but with the 100 ms step. For example, at 60 ms the
        /// target is -40, so the time becomes 0.
        /// </summary>
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            var seekToTime = vlcMediaPlayer.Time - backwardInterval_small; //back 100 ms
            if (seekToTime > 0) vlcMediaPlayer.Time = seekToTime; //else set to zero
            else if (vlcMediaPlayer.Time < backwardInterval_small)
            {
                vlcMediaPlayer.Time = 0;
            }
            vlcVideoView.Focus();
        }

        /// <summary>
        /// Steps forward 100 ms and clamps at the end. For example, with a length of 60000 and a
        /// time of 59950, the target 60050 is past the end, and since 59950 is greater than 59900
        /// the time is set to the length.
        /// </summary>
        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            var seekToTime = vlcMediaPlayer.Time + forwardInterval_small; //forward 100 ms
            if (seekToTime < vlcMediaPlayer.Length) vlcMediaPlayer.Time = seekToTime; //end of video
            else if (vlcMediaPlayer.Time > vlcMediaPlayer.Length - forwardInterval_small)
            {
                vlcMediaPlayer.Time = vlcMediaPlayer.Length;
            }
            vlcVideoView.Focus();
        }

        /// <summary>
        /// Same clamping as ForwardBtn_Click but with the 5000 ms step. Near the end, the time
        /// moves to the video's length.
        /// </summary>
        private void ForwardFastBtn_Click(object sender, RoutedEventArgs e)
        {
            var seekToTime = vlcMediaPlayer.Time + forwardInterval; //forward 5000ms
            if (seekToTime < vlcMediaPlayer.Length) vlcMediaPlayer.Time = seekToTime; //end of video
            else if (vlcMediaPlayer.Time > vlcMediaPlayer.Length - forwardInterval)
            {
                vlcMediaPlayer.Time = vlcMediaPlayer.Length;
            }
            vlcVideoView.Focus();
        }

        /// <summary>
        /// Acts only while the player is playing, so stopping a paused video leaves it unchanged. A
        /// stop resets both labels to "00:00:00" and sets isVideoEnded, so the next Play reloads
        /// the file.
        /// </summary>
        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (vlcMediaPlayer.IsPlaying)
                {
                    vlcMediaPlayer.Stop();

                    StatusLbl.Text = FormatTime(0);
                    DurationLbl.Text = FormatTime(0);
                    isVideoEnded = true;
                    (this.DataContext as ReviewVM).SelectTool("videoPlayerStop");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while stopping video", ex);
            }
        }

        /// <summary>
        /// Marks the start of a user drag so the timer stops overwriting the bar.
        /// </summary>
        private void SeekBar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isUserDraggingSeekBar = true;
        }

        // Update the video time while dragging
        private void SeekBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The timer also sets SeekBar.Value. This flag ensures only changes made by the user's
            // drag are sent to the player, and not those programmatic updates.
            if (isUserDraggingSeekBar) vlcMediaPlayer.Time = (long)SeekBar.Value;
        }
        /// <summary>
        /// Clears the drag flag and applies the final thumb position, in case the last value change
        /// was missed.
        /// </summary>
        private void SeekBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            isUserDraggingSeekBar = false;
            vlcMediaPlayer.Time = (long)SeekBar.Value;
        }

        /// <summary>
        /// Seeks by the fraction of the bar that was clicked. For example, a click at x 150 on a
        /// 600-wide bar gives 0.25, which moves playback to a quarter of the video.
        /// </summary>
        private void SeekBar_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Double position = e.GetPosition(SeekBar).X / SeekBar.ActualWidth;
            vlcMediaPlayer.Position = (float)position;
        }

        /// <summary>
        /// Always produces two-digit fields for hours, minutes and seconds. For example, 3,725,000
        /// ms gives "01:02:05", and 0 gives "00:00:00".
        /// </summary>
        private string FormatTime(long milliseconds)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(milliseconds);
            return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
        }

        /// <summary>
        /// If the video is playing, it is paused for the snapshot and then resumed. The snapshot is
        /// taken at the capture size into a file named after the local time in 12-hour "hh.mm.ss"
        /// form, so two snapshots in the same second, or twelve hours apart, share a name. It
        /// returns the working-directory path of that file, the current time and the length, both
        /// in milliseconds. It returns null when the length is not yet known or an error occurs.
        /// </summary>
        public object[] GetVideoFrame()
        {
            try
            {

                if (vlcMediaPlayer.Length > 0)
                {
                    object[] args = new object[3];
                    var timestamp = DateTime.Now.ToString("hh.mm.ss");
                    bool isPlaying = false;
                    if (vlcMediaPlayer.IsPlaying)
                    {
                        vlcMediaPlayer.Pause();
                        isPlaying = true;
                    }
                    var fileName = timestamp + ".png";
                    vlcMediaPlayer.TakeSnapshot(0, fileName, (uint)ImageBuffers.CaptureWidth, (uint)ImageBuffers.CaptureHeight);
                    if (isPlaying)
                    {
                        vlcMediaPlayer.Play();
                    }
                    vlcVideoView.Focus();
                    args[0] = Environment.CurrentDirectory + Path.DirectorySeparatorChar + fileName;
                    args[1] = vlcMediaPlayer.Time;
                    args[2] = vlcMediaPlayer.Length;
                    return args;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error on extracting video frame from video player", ex);
                return null;
            }
        }
        /// <summary>
        /// LibVLC raises this event on its own thread, so all work is moved to the control's
        /// dispatcher. The video is marked as ended, rewound and paused, then reloaded so the next
        /// Play starts from the beginning.
        /// </summary>
        private void VlcMediaPlayer_EndReached(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    isVideoEnded = true;
                    vlcMediaPlayer.Position = 0.0f;
                    PauseBtn_Click(null, null);
                    RestartVideo();
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error during end of video play", ex);
                }
            }));
        }

        /// <summary>
        /// LoadVideo runs on a worker thread so its 500 ms wait does not block the UI. Its pause
        /// notification already goes through the application dispatcher.
        /// </summary>
        private void RestartVideo()
        {
            Task.Run(() =>
            {
                LoadVideo(currentVideoPath);
            });
        }
    }
}
