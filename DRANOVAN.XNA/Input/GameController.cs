using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRANOVAN.XNA.Input
{
    /// <summary>
    /// One controller's state this frame and last frame, and the buttons newly pressed this frame.
    /// </summary>
    public class GameController
    {
        #region Fields

        /// <summary>
        /// Only these buttons are tested for presses; triggers and thumbstick directions never
        /// appear in Pressed.
        /// </summary>
        private static readonly Buttons[] AllButtons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick, Buttons.BigButton,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        #endregion

        #region Constructor

        internal GameController(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        #endregion

        #region Properties

        public PlayerIndex PlayerIndex { get; private set; }

        public GamePadState CurrentState { get; private set; }

        public GamePadState LastState { get; private set; }

        /// <summary>
        /// Buttons down this frame that were up last frame.
        /// </summary>
        public GamePadButtons PressedButtons { get; private set; }

        /// <summary>
        /// D-pad directions down this frame that were up last frame.
        /// </summary>
        public GamePadDPad PressedDPad { get; private set; }

        /// <summary>
        /// True when any button or d-pad direction was pressed this frame.
        /// </summary>
        public bool ButtonPressed { get; private set; }

        internal Buttons Pressed { get; private set; }

        #endregion

        #region Methods

        internal void Update()
        {
            // Shifted before the read, so LastState is the previous frame's; on the first update
            // it is the default, all released.
            LastState = CurrentState;
            CurrentState = GamePad.GetState(PlayerIndex);

            Buttons pressed = 0;
            foreach (Buttons button in AllButtons)
            {
                // Down now and up last frame: a held button counts once, on the frame it went
                // down.
                if (CurrentState.IsButtonDown(button) && !LastState.IsButtonDown(button))
                {
                    pressed |= button;
                }
            }

            Pressed = pressed;
            ButtonPressed = pressed != 0;
            PressedButtons = new GamePadButtons(pressed);
            // The d-pad bits are in AllButtons, so the same edge test gives the d-pad presses.
            PressedDPad = new GamePadDPad(
                ToState(pressed, Buttons.DPadUp),
                ToState(pressed, Buttons.DPadDown),
                ToState(pressed, Buttons.DPadLeft),
                ToState(pressed, Buttons.DPadRight));
        }

        private static ButtonState ToState(Buttons buttons, Buttons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        #endregion
    }
}
