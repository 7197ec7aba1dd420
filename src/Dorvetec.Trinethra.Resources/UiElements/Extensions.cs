using System.Windows;
using System.Windows.Shapes;

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// Hit tests on the outlines drawn over an image, for editing them by their vertices.
    /// </summary>
    public static class Extensions
    {
        public enum PolygonHitTypes
        {
            None,
            Vertex
        }

        /// <summary>
        /// Distance (canvas pixels) within which a point is taken to be on a vertex.
        /// </summary>
        private const double VertexHitDistance = 5;

        /// <summary>
        /// Whether the point lies on one of the polygon's vertices; partIndex is that vertex's index, else -1.
        /// </summary>
        public static bool IsAt(this Polygon polygon, Point point, out PolygonHitTypes hitType, out int partIndex)
        {
            hitType = PolygonHitTypes.None;
            partIndex = -1;
            var points = polygon.Points;
            if (points == null)
            {
                return false;
            }
            for (int i = 0; i < points.Count; i++)
            {
                if ((points[i] - point).Length <= VertexHitDistance)
                {
                    hitType = PolygonHitTypes.Vertex;
                    partIndex = i;
                    return true;
                }
            }
            return false;
        }
    }
}
