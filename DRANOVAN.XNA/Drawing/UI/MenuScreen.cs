/*
 * Lays out its controls as a column centred in the title-safe area, recomputing each control's
 * Location on every draw from the current Size values, and tells each control whether it is the
 * selected one. Input moves a wrapping selection index, plays SelectSound or ClickSound, and
 * raises MenuItemSelected with the chosen control; B or Back removes the screen from its stack.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRANOVAN.XNA.Drawing.UI.Controls;
using DRANOVAN.XNA.Input;

namespace DRANOVAN.XNA.Drawing.UI
{
    /// <summary>
    /// A vertical list of controls. Up and down move the selection, A or Start chooses, B or Back leaves.
    /// </summary>
    public class MenuScreen : Screen
    {
        #region Fields

        /// <summary>
        /// Raw index, read through Selected so that a shrinking Controls list never leaves it past
        /// the end.
        /// </summary>
        private int _selected;

        #endregion

        #region Events

        public event EventHandler<SelectedControlArgs> MenuItemSelected;

        #endregion

        #region Constructor

        public MenuScreen(bool isPopup)
            : base(true, isPopup)
        {
            Controls = new List<Control>();
        }

        #endregion

        #region Properties

        public IList<Control> Controls { get; private set; }

        /// <summary>
        /// Drawn under the controls.
        /// </summary>
        public Texture2D BackgroundImage { get; set; }

        /// <summary>
        /// The cue played when the selection moves.
        /// </summary>
        public string SelectSound { get; set; }

        /// <summary>
        /// The selected index, kept within the list as controls are removed.
        /// </summary>
        private int Selected
        {
            get
            {
                if (_selected >= Controls.Count)
                {
                    // Clamps to the last control, e.g. index 5 with 3 controls becomes 2; with no
                    // controls it becomes 0.
                    _selected = Math.Max(0, Controls.Count - 1);
                }
                return _selected;
            }
        }

        #endregion

        #region Screen Overrides

        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            GamePadButtons pressed = controller.PressedButtons;
            float lastY = controller.LastState.ThumbSticks.Left.Y;
            float currentY = controller.CurrentState.ThumbSticks.Left.Y;

            if (Controls.Count > 0)
            {
                // The stick counts only when it crosses 0.5 in this frame, so holding it up moves
                // the selection once rather than every frame.
                if (controller.PressedDPad.Up == ButtonState.Pressed || (lastY < 0.5f && currentY > 0.5f))
                {
                    // Adding Count before subtracting keeps the value non-negative: at 0 with 4
                    // controls, (0 + 3) % 4 gives 3, wrapping to the bottom.
                    _selected = (Selected + Controls.Count - 1) % Controls.Count;
                    PlaySound(SelectSound);
                }
                else if (controller.PressedDPad.Down == ButtonState.Pressed || (lastY > -0.5f && currentY < -0.5f))
                {
                    _selected = (Selected + 1) % Controls.Count;
                    PlaySound(SelectSound);
                }
                else if (pressed.A == ButtonState.Pressed || pressed.Start == ButtonState.Pressed)
                {
                    PlaySound(ClickSound);
                    if (MenuItemSelected != null)
                    {
                        MenuItemSelected(this, new SelectedControlArgs(Controls[Selected]));
                    }
                }
            }

            // Checked even with no controls, so an empty menu can still be left.
            if (pressed.B == ButtonState.Pressed || pressed.Back == ButtonState.Pressed)
            {
                Exit();
            }

            base.OnPlayerInput(controller, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle safeArea = viewport.TitleSafeArea;

            if (BackgroundImage != null)
            {
                // Scales the image by viewport height over 1080, e.g. a 1920x1080 image on a
                // 720-high viewport becomes 1280x720, centred horizontally with its top at 0.
                float scale = viewport.Height / 1080f;
                int width = (int)(BackgroundImage.Width * scale);
                int height = (int)(BackgroundImage.Height * scale);
                spriteBatch.Begin();
                spriteBatch.Draw(BackgroundImage, new Rectangle((viewport.Width - width) / 2, 0, width, height), Color.White);
                spriteBatch.End();
            }

            float totalHeight = 0;
            foreach (Control control in Controls)
            {
                totalHeight += control.Size.Y;
            }

            // Read once before the loop, so the clamp happens before any control is drawn.
            int selected = Selected;
            // Starts half the column's height above the safe area's centre, so the whole column is
            // vertically centred.
            float y = safeArea.Center.Y - totalHeight / 2;
            for (int i = 0; i < Controls.Count; i++)
            {
                Control control = Controls[i];
                control.Location = new Vector2(safeArea.Center.X - control.Size.X / 2, y);
                control.Draw(device, spriteBatch, gameTime, i == selected);
                y += control.Size.Y;
            }

            base.OnDraw(device, spriteBatch, gameTime);
        }

        #endregion
    }
}
