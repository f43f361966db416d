using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Audio;
using DRANOVAN.XNA.Games;
using DRANOVAN.XNA.Input;

namespace DRANOVAN.XNA.Drawing.UI
{
    /// <summary>
    /// A screen on a ScreenGroup's stack. A popup lets the screen below it show (and update) too;
    /// of the shown screens, the topmost that accepts input gets the controllers.
    /// </summary>
    public class Screen
    {
        #region Events

        public event EventHandler<ControllerInputEventArgs> ProcessingPlayerInput;

        public event EventHandler<UpdateEventArgs> Updating;

        public event EventHandler<DrawEventArgs> BeforeDraw;

        /// <summary>
        /// Raised when the screen is removed from its stack (not when it is covered).
        /// </summary>
        public event EventHandler DeActivated;

        #endregion

        #region Constructor

        protected Screen(bool acceptInput, bool isPopup)
        {
            AcceptInput = acceptInput;
            IsPopup = isPopup;
        }

        #endregion

        #region Properties

        public bool AcceptInput { get; set; }

        internal bool IsPopup { get; private set; }

        /// <summary>
        /// The controller whose input OnPlayerInput receives.
        /// </summary>
        public PlayerIndex SelectedPlayer { get; set; }

        /// <summary>
        /// When set, the screen is cleared to this colour before it draws.
        /// </summary>
        public Color? BackgroundColor { get; set; }

        public string ClickSound { get; set; }

        /// <summary>
        /// The stack holding this screen; null when it is on none.
        /// </summary>
        internal ScreenGroup Owner { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Removes this screen from its stack.
        /// </summary>
        public void Exit()
        {
            if (Owner != null)
            {
                Owner.RemoveScreen(this);
            }
        }

        public virtual void Update(DRANOVANGame game, GameTime gameTime)
        {
            // OnUpdate runs before the Updating handlers.
            OnUpdate(game, gameTime);

            if (Updating != null)
            {
                Updating(this, new UpdateEventArgs(gameTime));
            }
        }

        internal void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (BackgroundColor.HasValue)
            {
                // Clear(Color) clears depth and stencil as well.
                device.Clear(BackgroundColor.Value);
            }

            if (BeforeDraw != null)
            {
                BeforeDraw(this, new DrawEventArgs(device));
            }

            OnDraw(device, spriteBatch, gameTime);
        }

        internal void HandleInput(InputManager inputManager, GameTime gameTime)
        {
            OnInput(inputManager, gameTime);

            // A screen removed in OnInput gets no player input this frame.
            if (Owner != null)
            {
                // SelectedPlayer indexes the controllers, so PlayerIndex.One is used unless it is
                // set.
                OnPlayerInput(inputManager.Controllers[(int)SelectedPlayer], gameTime);
            }
        }

        internal void RaiseDeActivated()
        {
            if (DeActivated != null)
            {
                DeActivated(this, EventArgs.Empty);
            }
        }

        internal static void PlaySound(string cueName)
        {
            // A null cue name plays nothing.
            if (cueName != null)
            {
                SoundManager.Instance.PlayInstance(cueName);
            }
        }

        #endregion

        #region Overridables

        protected virtual void OnUpdate(DRANOVANGame game, GameTime gameTime)
        {
        }

        /// <summary>
        /// Draws the screen. The sprite batch is handed over not begun.
        /// </summary>
        protected virtual void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
        }

        /// <summary>
        /// Called every frame while this screen receives input, with every controller.
        /// </summary>
        protected virtual void OnInput(InputManager inputManager, GameTime gameTime)
        {
        }

        /// <summary>
        /// Called every frame while this screen receives input, with the SelectedPlayer's controller.
        /// </summary>
        protected virtual void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            // An override that skips this base call stops the event.
            if (ProcessingPlayerInput != null)
            {
                ProcessingPlayerInput(this, new ControllerInputEventArgs(controller, gameTime));
            }
        }

        #endregion
    }
}
