// Stand-in for the XNA Framework 3.1 math (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            System.Numerics.Plane plane = System.Numerics.Plane.CreateFromVertices(point1.ToNumerics(), point2.ToNumerics(), point3.ToNumerics());
            Normal = plane.Normal.ToXna();
            D = plane.D;
        }

        public float DotCoordinate(Vector3 value)
        {
            return Vector3.Dot(Normal, value) + D;
        }

        public float DotNormal(Vector3 value)
        {
            return Vector3.Dot(Normal, value);
        }
    }
}
