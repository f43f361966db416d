// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        AlphaBlend = 1,
        Additive
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1
    }

    /// <summary>
    /// Records on the device's text screen the name of each named texture and each string drawn.
    /// </summary>
    public class SpriteBatch
    {
        private readonly GraphicsDevice _device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            _device = graphicsDevice;
        }

        #region Begin / End
        /// <summary>
        /// Begin and End keep no state in this stub, so Draw works without Begin; XNA throws
        /// InvalidOperationException when Draw comes before Begin or Begin is called twice.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void End()
        {
        }
        #endregion

        #region Draw
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Show(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Show(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Show(texture);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Show(texture);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            _device.Show("S" + text, text + " (" + color.Name + ")");
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
        {
            DrawString(spriteFont, text.ToString(), position, color);
        }
        #endregion

        private void Show(Texture2D texture)
        {
            if (!string.IsNullOrEmpty(texture.Name))
            {
                _device.Show("T" + texture.Name, "[" + texture.Name + "]");
            }
        }
    }
}
