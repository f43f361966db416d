using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing.UI.Controls
{
    /// <summary>
    /// Something drawn on a screen at Location.
    /// </summary>
    public abstract class Control
    {
        public int ID { get; set; }

        public Vector2 Location { get; set; }

        /// <summary>
        /// MenuScreen stacks controls by Size.Y, centres them by Size.X, and overwrites Location
        /// every frame.
        /// </summary>
        public Vector2 Size { get; set; }

        /// <summary>
        /// Draws the control; the sprite batch is handed over not begun.
        /// </summary>
        public abstract void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, bool selected);
    }
}
