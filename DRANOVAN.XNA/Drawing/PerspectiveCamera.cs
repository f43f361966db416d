using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// A camera looking along its local -Z with local +Y up.
    /// </summary>
    public class PerspectiveCamera : Entity
    {
        private const float FieldOfView = MathHelper.PiOver4;
        /// <summary>
        /// Anything nearer than 0.1 or farther than 10000 units is clipped.
        /// </summary>
        private const float NearPlane = 0.1f;
        private const float FarPlane = 10000f;

        /// <summary>
        /// The inverse of the camera's world transform.
        /// </summary>
        internal virtual Matrix View
        {
            get { return Matrix.Invert(LocalToWorld); }
        }

        internal Matrix GetProjection(float aspectRatio)
        {
            return Matrix.CreatePerspectiveFieldOfView(FieldOfView, aspectRatio, NearPlane, FarPlane);
        }
    }
}
