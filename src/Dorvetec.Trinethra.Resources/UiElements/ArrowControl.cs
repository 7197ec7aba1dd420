using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// An arrow annotation placed on the review image; it fills its own width and height and points to the right.
    /// </summary>
    public class ArrowControl : UserControl
    {
        public ArrowControl()
        {
            var arrow = new Path
            {
                Data = Geometry.Parse("M 0,4 L 6,4 L 6,1 L 10,5 L 6,9 L 6,6 L 0,6 Z"),
                Stretch = Stretch.Fill,
                StrokeThickness = 1
            };
            arrow.SetResourceReference(Shape.FillProperty, "DarkPrimaryColor");
            arrow.SetResourceReference(Shape.StrokeProperty, "DarkPrimaryColor");
            Content = arrow;
            Background = Brushes.Transparent;
        }
    }
}
