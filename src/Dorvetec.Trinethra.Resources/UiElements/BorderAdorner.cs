/*
 * Draws a dashed blue frame in the adorner layer around the selected annotation. The frame sits 2
 * pixels outside each edge of the element, so it does not cover the annotation itself.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// A dashed frame drawn around the annotation that is selected.
    /// </summary>
    public class BorderAdorner : Adorner
    {
        private readonly Pen pen;

        public BorderAdorner(UIElement adornedElement) : base(adornedElement)
        {
            pen = new Pen(Brushes.DodgerBlue, 1.5) { DashStyle = DashStyles.Dash };
            // Turned off so that clicks and drags fall through to the annotation underneath
            // instead of stopping at the frame.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            // Grows the rectangle by 2 on every side: a 100x50 element gets a frame at (-2,-2)
            // that is 104x54.
            drawingContext.DrawRectangle(null, pen, new Rect(-2, -2, size.Width + 4, size.Height + 4));
        }
    }
}
