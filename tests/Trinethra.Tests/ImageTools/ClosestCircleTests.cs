using System.Collections.Generic;
using System.Windows;
using Dorvetec.Trinethra.Resources.UiElements;
using Xunit;

namespace Trinethra.Tests.ImageTools
{
    public class ClosestCircleTests
    {
        private static void AssertCircle(double x, double y, double r, params Point[] points)
        {
            var centre = new Point();
            double radius = 0;
            // Centre and radius are overwritten through ref and compared to 6 decimal places.
            ClosestCircle.FindMinimalBoundingCircle(new List<Point>(points), ref centre, ref radius);
            Assert.Equal(x, centre.X, 6);
            Assert.Equal(y, centre.Y, 6);
            Assert.Equal(r, radius, 6);
        }

        [Fact]
        public void OutlineClickedRoundTheDiscIsFittedWithTheSmallestCircleHoldingAllClicks()
        {
            // Four clicks on a circle (as the disc is outlined): the circle itself.
            AssertCircle(5, 0, 5, new Point(0, 0), new Point(10, 0), new Point(5, 5), new Point(5, -5));
            // Acute triangle: its circumcircle.
            AssertCircle(2, 5.0 / 6, 13.0 / 6, new Point(0, 0), new Point(4, 0), new Point(2, 3));
            // Obtuse triangle with a click inside: the circle over the two furthest clicks, not the circumcircle.
            AssertCircle(5, 0, 5, new Point(5, 1), new Point(5, 0.5), new Point(0, 0), new Point(10, 0));
        }
    }
}
