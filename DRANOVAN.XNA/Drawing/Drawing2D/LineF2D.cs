using System;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing.Drawing2D
{
    /// <summary>
    /// A segment from Start (t = 0) to End (t = 1).
    /// </summary>
    public struct LineF2D
    {
        private Vector2 _start;
        private Vector2 _end;

        public LineF2D(Vector2 start, Vector2 end)
        {
            _start = start;
            _end = end;
        }

        public Vector2 Start
        {
            get { return _start; }
        }

        public Vector2 End
        {
            get { return _end; }
        }

        public RectangleF BoundingBox
        {
            get
            {
                // Uses min and max so the box never has a negative width or height, whichever end
                // comes first.
                float left = Math.Min(_start.X, _end.X);
                float top = Math.Min(_start.Y, _end.Y);
                return new RectangleF(left, top, Math.Max(_start.X, _end.X) - left, Math.Max(_start.Y, _end.Y) - top);
            }
        }

        /// <summary>
        /// The segment parameters where it crosses the circle's edge. t1 is the first crossing on the
        /// segment; t2 the second one, or -1 when there is only one. Both are -1 when it returns false.
        /// </summary>
        public bool Intersects(Circle circle, out float t1, out float t2)
        {
            t1 = -1;
            t2 = -1;

            // Solves |f + t·d|² = r² as a·t² + b·t + c = 0. Example: (0,0)→(2,0), centre (0,0),
            // radius 1 gives a=4, b=0, c=-1, roots -0.5 and 0.5.
            Vector2 d = _end - _start;
            Vector2 f = _start - circle.Center;
            float a = Vector2.Dot(d, d);
            float b = 2 * Vector2.Dot(f, d);
            float c = Vector2.Dot(f, f) - circle.Radius * circle.Radius;
            float discriminant = b * b - 4 * a * c;
            // a is 0 only for a zero-length segment, which would divide by zero below; a negative
            // discriminant means the whole line misses the circle.
            if (a == 0 || discriminant < 0)
            {
                return false;
            }

            float root = (float)Math.Sqrt(discriminant);
            // a > 0 and root >= 0, so first <= second: first is the entry point, second the exit
            // point.
            float first = (-b - root) / (2 * a);
            float second = (-b + root) / (2 * a);
            bool firstOnSegment = first >= 0 && first <= 1;
            bool secondOnSegment = second >= 0 && second <= 1;
            if (firstOnSegment)
            {
                t1 = first;
                if (secondOnSegment)
                {
                    t2 = second;
                }
                return true;
            }
            // Only the exit point is on the segment, so the segment starts inside the circle. In
            // the example above t1 is 0.5 and t2 stays -1.
            if (secondOnSegment)
            {
                t1 = second;
                return true;
            }
            // Both roots are off the segment, so it lies wholly inside or wholly outside the
            // circle.
            return false;
        }
    }
}
