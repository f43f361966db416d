/*
 * Immutable float rectangle stored as position and size. Its edges are derived from these, and its
 * containment and overlap tests are inclusive.
 */
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing.Drawing2D
{
    /// <summary>
    /// An axis-aligned rectangle: X and Y are its smallest coordinates (Left, Top).
    /// Edges count as inside.
    /// </summary>
    public struct RectangleF
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;

        /// <summary>
        /// Sizes are stored as given. With a negative width, Right is less than Left, so
        /// Contains(Vector2) is false for every point.
        /// </summary>
        public RectangleF(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        #region Properties
        public float X
        {
            get { return _x; }
        }

        public float Y
        {
            get { return _y; }
        }

        public float Width
        {
            get { return _width; }
        }

        public float Height
        {
            get { return _height; }
        }

        public float Left
        {
            get { return _x; }
        }

        public float Top
        {
            get { return _y; }
        }

        /// <summary>
        /// Derived on each read: X 2 and Width 3 give Right 5.
        /// </summary>
        public float Right
        {
            get { return _x + _width; }
        }

        public float Bottom
        {
            get { return _y + _height; }
        }
        #endregion

        #region Tests
        public bool Contains(Vector2 point)
        {
            // Inclusive on all four edges: with X 0 and Width 10, points with X 0 and X 10 both
            // pass.
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }

        public bool Contains(RectangleF rect)
        {
            // The edges may coincide, so a rectangle contains itself.
            return rect.Left >= Left && rect.Right <= Right && rect.Top >= Top && rect.Bottom <= Bottom;
        }

        public bool IntersectsWith(RectangleF rect)
        {
            // Touching counts: rectangles that share only an edge or a corner return true.
            return rect.Left <= Right && rect.Right >= Left && rect.Top <= Bottom && rect.Bottom >= Top;
        }
        #endregion
    }
}
