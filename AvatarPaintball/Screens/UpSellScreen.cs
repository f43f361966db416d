/*
 * Trial-mode upsell screen that draws the Upsell image over the title-safe area and closes itself
 * as soon as the game is no longer in trial mode. Any controller pressing Start opens the
 * marketplace for that player, Back pushes the start screen, and B exits this screen.
 */
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework.Input;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    public class UpSellScreen : Screen
    {
        private static Texture2D _screenImage;

        /// <summary>
        /// Loaded once for the type on first use, which requires the game instance's content
        /// manager to be ready by then.
        /// </summary>
        static UpSellScreen()
        {
            _screenImage = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Upsell");
        }

        public UpSellScreen()
            : base(true, false)
        { 
        }

        protected override void OnUpdate(DRANOVANGame game, GameTime gameTime)
        {
            // This is checked on every update, so buying the game while this screen is up
            // dismisses it automatically.
            if (!Guide.IsTrialMode)
                Exit();

            base.OnUpdate(game, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Microsoft.Xna.Framework.Rectangle titleSafeArea = viewport.TitleSafeArea;


            spriteBatch.Begin();
            spriteBatch.Draw(UpSellScreen._screenImage, titleSafeArea, Color.White);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnInput(InputManager inputManager, Microsoft.Xna.Framework.GameTime gameTime)
        {
            for (int i = 0; i < inputManager.Controllers.Length; i++)
            {
                // Controller index i is cast to PlayerIndex, so the marketplace opens for the
                // player who pressed Start.
                GamePadButtons btns = inputManager.Controllers[i].PressedButtons;
                if (btns.Start == Microsoft.Xna.Framework.Input.ButtonState.Pressed)   
                    AvatarPaintballGame.Instance.ShowMarketPlace((PlayerIndex)i);
            }

            GamePadButtons buttonPressed = inputManager.ButtonsPressed;
            if (buttonPressed.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed)            
            AvatarPaintballGame.Instance._menuGroup.PushScreen(AvatarPaintballGame.Instance._startScreen);

            if (inputManager.ButtonsPressed.B == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                Exit();




            base.OnInput(inputManager, gameTime);
        }
    }
}
