// Stand-in for the XNA Framework 3.1 graphics device (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Viewport
    {
        #region Properties
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio
        {
            get { return (float)Width / Height; }
        }

        /// <summary>
        /// The inner 90 %, as a television shows it.
        /// </summary>
        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X + Width / 20, Y + Height / 20, Width - Width / 10, Height - Height / 10); }
        }
        #endregion

        /// <summary>
        /// Screen x and y in pixels, depth in z.
        /// </summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = world * view * projection;
            Vector3 vector = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            vector /= w;
            return new Vector3((vector.X + 1f) * 0.5f * Width + X,
                               (1f - vector.Y) * 0.5f * Height + Y,
                               vector.Z * (MaxDepth - MinDepth) + MinDepth);
        }
    }
}
