/*
 * Wraps a single child in a scale-then-translate transform so the child can be zoomed and panned
 * inside the border. Zooming by buttons keeps the child's centre still, and the mouse wheel keeps
 * the point under the cursor still. ShowFullImage fits a given size into the border. Dragging only
 * starts while SelectedTool has chosen "pan". The drag runs from left-button down, through mouse
 * capture on the child, to button up.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// A border whose child can be zoomed (buttons or mouse wheel) and, while the "pan" tool is chosen, dragged.
    /// </summary>
    public class ZoomBorder : Border
    {
        /// <summary>
        /// Each zoom step adds or removes 0.2 of scale; steps are refused rather than clamped at
        /// the limits.
        /// </summary>
        private const double ZoomStep = 0.2;
        private const double MinZoom = 1.0;
        private const double MaxZoom = 10.0;

        private UIElement child;
        private Point origin;
        private Point start;
        private bool panEnabled;

        public ZoomBorder()
        {
            MouseWheel += Child_MouseWheel;
            MouseLeftButtonDown += Child_MouseLeftButtonDown;
            MouseLeftButtonUp += Child_MouseLeftButtonUp;
            MouseMove += Child_MouseMove;
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                // Installs the transforms only for a new, non-null child; setting the same child
                // again keeps its current zoom and pan.
                if (value != null && value != Child)
                {
                    Initialize(value);
                }
                base.Child = value;
            }
        }

        /// <summary>
        /// Chooses the tool in use on the image: "pan" lets the zoomed image be dragged, any other tool stops it.
        /// </summary>
        public void SelectedTool(string tool)
        {
            panEnabled = tool == "pan";
            // Switching away from pan ends any drag in progress by releasing the capture the drag
            // relies on.
            if (!panEnabled && child != null && child.IsMouseCaptured)
            {
                child.ReleaseMouseCapture();
            }
        }

        public void ZoomIn()
        {
            ZoomAt(ZoomStep, CentreOfChild());
        }

        public void ZoomOut()
        {
            ZoomAt(-ZoomStep, CentreOfChild());
        }

        /// <summary>
        /// Back to the whole image: no zoom, no move.
        /// </summary>
        public void Reset()
        {
            if (child == null)
            {
                return;
            }
            // GetScale and GetTranslate rely on the TransformGroup that Initialize put on the
            // child.
            var scale = GetScale(child);
            scale.ScaleX = 1.0;
            scale.ScaleY = 1.0;
            var translate = GetTranslate(child);
            translate.X = 0.0;
            translate.Y = 0.0;
        }

        /// <summary>
        /// Shows an image of the given size whole and centred in the border.
        /// </summary>
        public void ShowFullImage(double width, double height)
        {
            if (child == null || width <= 0 || height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                Reset();
                return;
            }
            // Takes the smaller ratio so the whole image fits. For example, a border of 800x600
            // and an image of 1600x1000 gives min(0.5, 0.6) = 0.5.
            var fit = Math.Min(ActualWidth / width, ActualHeight / height);
            var childSize = child.RenderSize;
            var scale = GetScale(child);
            scale.ScaleX = fit;
            scale.ScaleY = fit;
            var translate = GetTranslate(child);
            // Centring uses the child's rendered size, while the scale came from the width and
            // height passed in.
            translate.X = (ActualWidth - childSize.Width * scale.ScaleX) / 2;
            translate.Y = (ActualHeight - childSize.Height * scale.ScaleY) / 2;
        }

        private void Initialize(UIElement element)
        {
            child = element;
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new TranslateTransform());
            // Scale comes before translate in the group, so the translate is in border pixels
            // after scaling.
            child.RenderTransform = group;
            // A (0,0) origin makes scaling act from the child's top-left, which the translate
            // arithmetic in ZoomAt assumes.
            child.RenderTransformOrigin = new Point(0.0, 0.0);
        }

        private Point CentreOfChild()
        {
            return child == null ? new Point() : new Point(child.RenderSize.Width / 2, child.RenderSize.Height / 2);
        }

        private void ZoomAt(double step, Point relative)
        {
            if (child == null)
            {
                return;
            }
            var scale = GetScale(child);
            var translate = GetTranslate(child);
            var zoom = scale.ScaleX + step;
            // Zooming out below 1.0 or in above 10.0 is refused. After ShowFullImage sets 0.5,
            // zooming out (to 0.3) is refused, but zooming in (to 0.7) is still allowed.
            if ((step < 0 && zoom < MinZoom) || zoom > MaxZoom)
            {
                return;
            }
            // This is the border position of the chosen child point before zooming.
            var absoluteX = relative.X * scale.ScaleX + translate.X;
            var absoluteY = relative.Y * scale.ScaleY + translate.Y;
            scale.ScaleX = zoom;
            scale.ScaleY = zoom;
            // Picks the translate so the same child point stays at the same border position. With
            // point (100,0), scale 1 and translate 0, zooming to 1.2 gives translate -20, and
            // 100*1.2-20 = 100.
            translate.X = absoluteX - relative.X * zoom;
            translate.Y = absoluteY - relative.Y * zoom;
        }

        private void Child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (child != null)
            {
                // Position is taken in the child's own coordinates, so the point under the cursor
                // stays put while zooming.
                ZoomAt(e.Delta > 0 ? ZoomStep : -ZoomStep, e.GetPosition(child));
            }
        }

        private void Child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (child != null && panEnabled)
            {
                var translate = GetTranslate(child);
                // Measured against the border rather than the child, because the child moves
                // during the drag.
                start = e.GetPosition(this);
                origin = new Point(translate.X, translate.Y);
                Cursor = Cursors.Hand;
                // Capture keeps move and up events coming even when the pointer leaves the child;
                // MouseMove pans only while it is held.
                child.CaptureMouse();
            }
        }

        private void Child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (child != null && child.IsMouseCaptured)
            {
                child.ReleaseMouseCapture();
                Cursor = Cursors.Arrow;
            }
        }

        private void Child_MouseMove(object sender, MouseEventArgs e)
        {
            if (child != null && child.IsMouseCaptured)
            {
                var translate = GetTranslate(child);
                // The new translate is the start translate plus the drag. A drag from (50,50) to
                // (70,40) gives moved = (-20,10), so the child shifts 20 right and 10 up.
                var moved = start - e.GetPosition(this);
                translate.X = origin.X - moved.X;
                translate.Y = origin.Y - moved.Y;
            }
        }

        private static ScaleTransform GetScale(UIElement element)
        {
            return ((TransformGroup)element.RenderTransform).Children.OfType<ScaleTransform>().First();
        }

        private static TranslateTransform GetTranslate(UIElement element)
        {
            return ((TransformGroup)element.RenderTransform).Children.OfType<TranslateTransform>().First();
        }
    }
}
