// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A texture's size and name; its pixels are not kept.
    /// </summary>
    public class Texture2D
    {
        internal Texture2D(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Name { get; private set; }
    }
}
