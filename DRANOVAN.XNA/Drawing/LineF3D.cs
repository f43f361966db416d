using System;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// A segment from Start (t = 0) to End (t = 1).
    /// </summary>
    public struct LineF3D
    {
        private Vector3 _start;
        private Vector3 _end;

        public LineF3D(Vector3 start, Vector3 end)
        {
            _start = start;
            _end = end;
        }

        public Vector3 End
        {
            get { return _end; }
        }

        public Vector3 GetValue(float t)
        {
            return _start + (_end - _start) * t;
        }

        /// <summary>
        /// Intersects the line through the segment with the plane. t is where the line meets the plane
        /// (0 when it runs parallel); hit tells whether it meets it at all. Returns true when the
        /// meeting point lies on the segment.
        /// </summary>
        public bool Intersect(Plane plane, out float t, out bool hit)
        {
            // The direction's component along the plane normal; near 0 the segment is parallel to
            // the plane.
            float denominator = plane.DotNormal(_end - _start);
            if (Math.Abs(denominator) < 1e-6f)
            {
                t = 0;
                hit = false;
                return false;
            }
            // Example: plane z = 0 with normal (0,0,1), from z=2 to z=-2: denominator -4, t = -2 /
            // -4 = 0.5.
            t = -plane.DotCoordinate(_start) / denominator;
            hit = true;
            // Ends are inclusive, so a segment touching the plane at an end point returns true.
            return t >= 0 && t <= 1;
        }
    }
}
