using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing.Drawing2D
{
    /// <summary>
    /// A closed polygon: each vertex joins the next, and the last joins the first.
    /// A repeated closing vertex (a zero-length edge) is allowed.
    /// </summary>
    public class Polygon2D
    {
        /// <summary>
        /// A crossing of a query segment with an edge: TargetT is the parameter along the query
        /// segment, Line the edge that was crossed.
        /// </summary>
        public struct IntersectionData
        {
            public float TargetT;
            public LineF2D Line;
        }

        #region Data
        private readonly Vector2[] _vertices;
        private readonly RectangleF _boundingBox;
        #endregion

        /// <summary>
        /// Copies the vertices, so later changes to the caller's list do not affect the polygon.
        /// </summary>
        public Polygon2D(IList<Vector2> vertices)
        {
            _vertices = new Vector2[vertices.Count];
            vertices.CopyTo(_vertices, 0);

            // With no vertices these sentinels remain, and width and height overflow to negative
            // infinity.
            float left = float.MaxValue, top = float.MaxValue;
            float right = float.MinValue, bottom = float.MinValue;
            foreach (Vector2 v in _vertices)
            {
                left = Math.Min(left, v.X);
                top = Math.Min(top, v.Y);
                right = Math.Max(right, v.X);
                bottom = Math.Max(bottom, v.Y);
            }
            _boundingBox = new RectangleF(left, top, right - left, bottom - top);
        }

        public RectangleF BoundingBox
        {
            get { return _boundingBox; }
        }

        #region Queries
        /// <summary>
        /// Even-odd test of the point against the edges.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            bool inside = false;
            // j trails i, so the first pair is (first, last) and closes the polygon.
            for (int i = 0, j = _vertices.Length - 1; i < _vertices.Length; j = i++)
            {
                Vector2 a = _vertices[i];
                Vector2 b = _vertices[j];
                // The straddle test is true only when a.Y != b.Y, so the division below never
                // divides by zero; horizontal edges are skipped. An empty polygon contains
                // nothing.
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The vector from the point to the nearest point of the polygon's boundary.
        /// </summary>
        public Vector2 ShortestVectorTo(Vector2 point)
        {
            // With no vertices the loop never runs and the result is the zero vector.
            Vector2 nearest = _vertices.Length > 0 ? _vertices[0] : point;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i < _vertices.Length; i++)
            {
                Vector2 a = _vertices[i];
                Vector2 edge = _vertices[(i + 1) % _vertices.Length] - a;
                float lengthSquared = edge.LengthSquared();
                // Projects the point onto the edge, clamped to its ends. A zero-length edge, such
                // as a repeated closing vertex, gives t = 0 and uses its start.
                float t = lengthSquared > 0 ? MathHelper.Clamp(Vector2.Dot(point - a, edge) / lengthSquared, 0, 1) : 0;
                Vector2 candidate = a + edge * t;
                float distance = Vector2.DistanceSquared(candidate, point);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = candidate;
                }
            }
            // Points from the query point to the boundary. It is zero when the point lies on an
            // edge, inside or out.
            return nearest - point;
        }

        /// <summary>
        /// Adds one entry for every edge the segment crosses.
        /// </summary>
        public void ParametricIntersections(LineF2D line, List<IntersectionData> intersections)
        {
            Vector2 p = line.Start;
            // The query is p + t·r and the edge is q + u·s; a crossing needs both t and u in [0,
            // 1].
            Vector2 r = line.End - line.Start;
            for (int i = 0; i < _vertices.Length; i++)
            {
                Vector2 q = _vertices[i];
                Vector2 s = _vertices[(i + 1) % _vertices.Length] - q;
                float denominator = Cross(r, s);
                // Skips parallel and collinear edges, so a segment that runs along an edge adds
                // nothing for that edge.
                if (Math.Abs(denominator) < 1e-9f)
                {
                    continue;
                }
                Vector2 qp = q - p;
                float t = Cross(qp, s) / denominator;
                float u = Cross(qp, r) / denominator;
                // Ends are inclusive, so a segment through a vertex is reported once for each of
                // the two edges meeting there.
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
                {
                    IntersectionData data = new IntersectionData();
                    data.TargetT = t;
                    data.Line = new LineF2D(q, q + s);
                    intersections.Add(data);
                }
            }
        }

        /// <summary>
        /// The z component of the 3D cross product; zero when the vectors are parallel.
        /// </summary>
        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
        #endregion
    }
}
