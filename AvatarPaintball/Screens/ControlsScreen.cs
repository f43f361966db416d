/*
 * Shows the controls image as a full-screen overlay until any button is pressed. The texture is
 * loaded once and shared by all instances. Each draw scales it to the viewport height, relative to
 * 1080 lines, and centres it horizontally.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.UI;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    using DRANOVAN.XNA.Input;

    public class ControlsScreen : Screen
    {
        private AvatarPaintballGame _game;
        private SpriteFont _UIFont;

        /// <summary>
        /// Loaded by the static constructor, which needs AvatarPaintballGame.Instance and its
        /// Content to exist already.
        /// </summary>
        static Texture2D _controlsScreen;

        static ControlsScreen()
        {
            _controlsScreen = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Controls");
        }

        public ControlsScreen(AvatarPaintballGame game)
            : base(true, false)
        {
            _game = game;
            _UIFont = _game._gameFont;
        }

        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            // Any button closes the screen; the input is still passed to the base handler
            // afterwards.
            if (controller.ButtonPressed)
                Exit();
            base.OnPlayerInput(controller, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;

            // The scale maps a 1080-line layout onto the current height; a 720-line viewport gives
            // 0.667.
            float scale = viewport.Height / 1080f;
            

            spriteBatch.Begin();

            // Only the width uses the scale. The height is stretched to the title-safe area, so
            // the aspect ratio holds only when that area's height matches the scaled height. A
            // 1920-wide texture at 0.667 becomes 1280 wide, and on a 1280-wide viewport its left
            // edge is at (1280 - 1280) / 2 = 0.
            int width = (int)(_controlsScreen.Width * scale);
            spriteBatch.Draw(_controlsScreen, new Rectangle(((viewport.Width - width) / 2), titleSafeArea.Top, width, titleSafeArea.Height), Color.White);
            spriteBatch.End();
            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
