using System;
using System.Collections.Generic;
using System.Windows;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// The smallest circle enclosing a set of points (the disc or cup outline fitted to the points clicked round it).
    /// </summary>
    public static class ClosestCircle
    {
        private const double Tolerance = 1e-7;

        /// <summary>
        /// Finds the minimal circle holding all the points (incremental construction: each point outside the circle so
        /// far lies on the boundary of the next one); centre and radius are set, left as they are for no points.
        /// </summary>
        public static void FindMinimalBoundingCircle(List<Point> points, ref Point centre, ref double radius)
        {
            if (points == null || points.Count == 0)
            {
                return;
            }
            Point c = points[0];
            double r = 0;
            for (int i = 1; i < points.Count; i++)
            {
                if (Contains(c, r, points[i]))
                {
                    continue;
                }
                c = points[i];
                r = 0;
                for (int j = 0; j < i; j++)
                {
                    if (Contains(c, r, points[j]))
                    {
                        continue;
                    }
                    c = new Point((points[i].X + points[j].X) / 2, (points[i].Y + points[j].Y) / 2);
                    r = (points[i] - c).Length;
                    for (int k = 0; k < j; k++)
                    {
                        if (Contains(c, r, points[k]))
                        {
                            continue;
                        }
                        Circumcircle(points[i], points[j], points[k], ref c, ref r);
                    }
                }
            }
            centre = c;
            radius = r;
        }

        private static bool Contains(Point centre, double radius, Point p)
        {
            return (p - centre).Length <= radius + Tolerance * Math.Max(1, radius);
        }

        private static void Circumcircle(Point a, Point b, Point c, ref Point centre, ref double radius)
        {
            double bx = b.X - a.X, by = b.Y - a.Y;
            double cx = c.X - a.X, cy = c.Y - a.Y;
            double d = 2 * (bx * cy - by * cx);
            if (Math.Abs(d) < Tolerance)
            {
                // Collinear: the circle over the two points furthest apart.
                Point p = a, q = b;
                if ((c - a).Length > (q - p).Length)
                {
                    q = c;
                }
                if ((c - b).Length > (q - p).Length)
                {
                    p = b;
                    q = c;
                }
                centre = new Point((p.X + q.X) / 2, (p.Y + q.Y) / 2);
                radius = (p - centre).Length;
                return;
            }
            double b2 = bx * bx + by * by;
            double c2 = cx * cx + cy * cy;
            double ux = (cy * b2 - by * c2) / d;
            double uy = (bx * c2 - cx * b2) / d;
            centre = new Point(a.X + ux, a.Y + uy);
            radius = Math.Sqrt(ux * ux + uy * uy);
        }
    }
}
