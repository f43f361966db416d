using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing
{
    public static class PlaneTools
    {
        /// <summary>
        /// The plane through the point with the given normal.
        /// </summary>
        public static Plane Create(Vector3 point, Vector3 normal)
        {
            // Plane keeps D so that Dot(normal, p) + D is zero for every point p on it.
            return new Plane(normal, -Vector3.Dot(normal, point));
        }
    }
}
