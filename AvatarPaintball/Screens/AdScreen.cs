/*
 * Full-screen advert that draws the Advert texture over the title-safe area. Pressing Start quits
 * the game. Pressing Back pushes the upsell screen and then the start screen onto the menu group.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using DRANOVAN.XNA.Audio;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    public class AdScreen : Screen
    {
        private static Texture2D _screenImage;

        /// <summary>
        /// Runs once before the type is first used, so the game instance and its content manager
        /// must exist by then. The texture is shared by every AdScreen.
        /// </summary>
        static AdScreen()
        {
            _screenImage = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Advert");
        }


        public AdScreen()
            : base(true, false)
        {

        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, Microsoft.Xna.Framework.GameTime gameTime)
        {
            Viewport viewport = device.Viewport;

            Microsoft.Xna.Framework.Rectangle titleSafeArea = viewport.TitleSafeArea;


            spriteBatch.Begin();
            // The image is stretched to fill the title-safe rectangle regardless of its own aspect
            // ratio.
            spriteBatch.Draw(AdScreen._screenImage, titleSafeArea, Color.White);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnInput(InputManager inputManager, Microsoft.Xna.Framework.GameTime gameTime)
        {
            GamePadButtons btns = inputManager.ButtonsPressed;
         
            if (btns.Start == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
            {
                AvatarPaintballGame.Instance.Exit();
            }

            if (inputManager.ButtonsPressed.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
            {
                AvatarPaintballGame.Instance._menuGroup.PushScreen(AvatarPaintballGame.Instance._upSellScreen);
                AvatarPaintballGame.Instance._menuGroup.PushScreen(AvatarPaintballGame.Instance._startScreen);
            }
            

            base.OnInput(inputManager, gameTime);
        }
    }
}
