using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// A camera at its world position that keeps looking at another entity.
    /// </summary>
    public class LookAtCamera : PerspectiveCamera
    {
        public LookAtCamera()
        {
            // Default up is world +Y.
            Up = Vector3.Up;
        }

        public Entity LookAtEntity { get; set; }

        public Vector3 Up { get; set; }

        internal override Matrix View
        {
            get
            {
                // Without a target, the view falls back to the base camera's own view.
                if (LookAtEntity == null)
                {
                    return base.View;
                }
                // Rebuilt from world positions on every access. An Up parallel to the line of
                // sight, or a target at the camera's position, gives a degenerate view.
                return Matrix.CreateLookAt(WorldPosition, LookAtEntity.WorldPosition, Up);
            }
        }
    }
}
