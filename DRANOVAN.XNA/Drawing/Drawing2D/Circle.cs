/*
 * Immutable circle given by a centre and radius, with a point-containment test.
 */
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing.Drawing2D
{
    public struct Circle
    {
        private Vector2 _center;
        private float _radius;

        public Circle(Vector2 center, float radius)
        {
            _center = center;
            _radius = radius;
        }

        public Vector2 Center
        {
            get { return _center; }
        }

        public float Radius
        {
            get { return _radius; }
        }

        public bool Contains(Vector2 point)
        {
            // Compares squared distances to avoid a square root. A point on the edge counts as
            // inside, and a negative radius acts like its absolute value.
            return Vector2.DistanceSquared(point, _center) <= _radius * _radius;
        }
    }
}
