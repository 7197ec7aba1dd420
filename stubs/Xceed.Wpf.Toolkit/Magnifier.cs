// Stands in for Xceed's Magnifier and MagnifierManager (Extended WPF Toolkit, not served): a round lens that
// follows the mouse over the element it is attached to and shows the part under it enlarged; a ZoomFactor of
// 0 hides it, a smaller factor zooms more (the lens shows 2 x Radius x ZoomFactor of the element).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class Magnifier : Control
    {
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(
            "ZoomFactor", typeof(double), typeof(Magnifier), new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(double), typeof(Magnifier), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        private readonly VisualBrush brush = new VisualBrush { ViewboxUnits = BrushMappingMode.Absolute };

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public Magnifier()
        {
            IsHitTestVisible = false;
            BorderBrush = Brushes.Gray;
        }

        internal void Show(Visual target, Point position)
        {
            brush.Visual = target;
            double size = 2 * Radius * ZoomFactor;
            brush.Viewbox = new Rect(position.X - size / 2, position.Y - size / 2, size, size);
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(2 * Radius, 2 * Radius);
        }

        /// <summary>
        /// The circle and its 2-wide pen are fixed in code, so templates, Background and
        /// BorderThickness have no effect, unlike the toolkit control, which also offers a
        /// rectangular frame.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (ZoomFactor <= 0 || brush.Visual == null)
            {
                return;
            }
            drawingContext.DrawEllipse(brush, new Pen(BorderBrush, 2), new Point(Radius, Radius), Radius, Radius);
        }
    }

    public static class MagnifierManager
    {
        public static readonly DependencyProperty MagnifierProperty = DependencyProperty.RegisterAttached(
            "Magnifier", typeof(Magnifier), typeof(MagnifierManager), new UIPropertyMetadata(null, OnMagnifierChanged));

        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "MagnifierAdorner", typeof(MagnifierAdorner), typeof(MagnifierManager), new UIPropertyMetadata(null));

        public static Magnifier GetMagnifier(UIElement element)
        {
            return (Magnifier)element.GetValue(MagnifierProperty);
        }

        public static void SetMagnifier(UIElement element, Magnifier value)
        {
            element.SetValue(MagnifierProperty, value);
        }

        private static void OnMagnifierChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }
            element.MouseEnter -= Element_MouseMove;
            element.MouseMove -= Element_MouseMove;
            element.MouseLeave -= Element_MouseLeave;
            if (e.NewValue != null)
            {
                // Only enter, move and leave are handled, so the toolkit's zoom on the mouse wheel
                // does nothing with this stub.
                element.MouseEnter += Element_MouseMove;
                element.MouseMove += Element_MouseMove;
                element.MouseLeave += Element_MouseLeave;
            }
        }

        private static void Element_MouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var magnifier = GetMagnifier(element);
            if (magnifier == null || magnifier.ZoomFactor <= 0)
            {
                Element_MouseLeave(sender, e);
                return;
            }
            var adorner = (MagnifierAdorner)element.GetValue(AdornerProperty);
            if (adorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer == null)
                {
                    return;
                }
                adorner = new MagnifierAdorner(element, magnifier);
                layer.Add(adorner);
                element.SetValue(AdornerProperty, adorner);
            }
            var position = e.GetPosition(element);
            magnifier.Show(element, position);
            adorner.MoveTo(position);
        }

        private static void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var adorner = (MagnifierAdorner)element.GetValue(AdornerProperty);
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(element)?.Remove(adorner);
                element.ClearValue(AdornerProperty);
            }
        }

        private class MagnifierAdorner : Adorner
        {
            private readonly Magnifier magnifier;
            private readonly VisualCollection children;
            private Point position;

            public MagnifierAdorner(UIElement element, Magnifier magnifier) : base(element)
            {
                this.magnifier = magnifier;
                children = new VisualCollection(this) { magnifier };
                IsHitTestVisible = false;
            }

            public void MoveTo(Point point)
            {
                position = point;
                InvalidateArrange();
            }

            protected override int VisualChildrenCount
            {
                get { return children.Count; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return children[index];
            }

            protected override Size MeasureOverride(Size constraint)
            {
                magnifier.Measure(constraint);
                return base.MeasureOverride(constraint);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                double size = 2 * magnifier.Radius;
                magnifier.Arrange(new Rect(position.X - size / 2, position.Y - size / 2, size, size));
                return finalSize;
            }
        }
    }
}
