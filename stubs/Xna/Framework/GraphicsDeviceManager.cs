// Stand-in for the XNA Framework 3.1 game loop (Windows / Xbox 360 only), written for this project from its callers.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            // This stub defaults to 1280x720, while XNA defaults to 800x600.
            PreferredBackBufferWidth = 1280;
            PreferredBackBufferHeight = 720;
            game.GraphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }

        internal GraphicsDevice CreateDevice()
        {
            return new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
