// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Effect
    {
    }

    /// <summary>
    /// Holds the values set; nothing is rendered.
    /// </summary>
    public class BasicEffect : Effect
    {
        internal BasicEffect()
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            Alpha = 1f;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public float Alpha { get; set; }
        public bool LightingEnabled { get; set; }
        public bool PreferPerPixelLighting { get; set; }

        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
        }
    }
}
