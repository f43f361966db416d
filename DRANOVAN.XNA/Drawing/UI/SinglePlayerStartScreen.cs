/*
 * Watches every controller for a Start press, records the first controller pressing it as
 * SelectedPlayer, plays ClickSound and raises OnStartPressed, and draws the prompt centred
 * horizontally three quarters of the way down the title-safe area.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRANOVAN.XNA.Games;
using DRANOVAN.XNA.Input;

namespace DRANOVAN.XNA.Drawing.UI
{
    /// <summary>
    /// "Press Start": the controller that presses Start becomes the SelectedPlayer. B or Back leaves.
    /// </summary>
    public class SinglePlayerStartScreen : Screen
    {
        #region Fields

        private const string PressStartText = "Press Start";

        #endregion

        #region Events

        public event EventHandler OnStartPressed;

        #endregion

        #region Constructor

        public SinglePlayerStartScreen(bool isPopup)
            : base(true, isPopup)
        {
        }

        #endregion

        #region Screen Overrides

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            // Controllers are scanned in index order and the loop stops at the first hit, so when
            // two press Start in one frame the lower index wins and the event fires once.
            for (int i = 0; i < inputManager.Controllers.Length; i++)
            {
                if (inputManager.Controllers[i].PressedButtons.Start == ButtonState.Pressed)
                {
                    SelectedPlayer = (PlayerIndex)i;
                    PlaySound(ClickSound);
                    if (OnStartPressed != null)
                    {
                        OnStartPressed(this, EventArgs.Empty);
                    }
                    break;
                }
            }

            // Checked after Start, so a frame with both Start and B pressed raises OnStartPressed
            // and then exits.
            GamePadButtons pressed = inputManager.ButtonsPressed;
            if (pressed.B == ButtonState.Pressed || pressed.Back == ButtonState.Pressed)
            {
                Exit();
            }

            base.OnInput(inputManager, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            SpriteFont font = DRANOVANGame.Current.EngineFont;
            Rectangle safeArea = device.Viewport.TitleSafeArea;
            Vector2 size = font.MeasureString(PressStartText);
            // For example, a safe area with Top 36 and Height 648 puts the text's top at 36 + 486
            // = 522.
            Vector2 position = new Vector2(safeArea.Center.X - size.X / 2, safeArea.Top + safeArea.Height * 0.75f);

            spriteBatch.Begin();
            DrawingTools.DrawOutlinedText(spriteBatch, font, PressStartText, position, Color.White, Color.Black, 2);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        #endregion
    }
}
