// Stand-in for the XNA Framework 3.1 input (Windows / Xbox 360 only), written for this project from its callers.
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Controller One is the pad script (<see cref="PadScript"/>, which sets the fields); Two to Four are not connected.
    /// </summary>
    public static class GamePad
    {
        #region Fields
        internal static Buttons Pressed;
        internal static Vector2 LeftStick;
        internal static Vector2 RightStick;
        internal static float LeftTrigger;
        internal static float RightTrigger;
        #endregion

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex == PlayerIndex.One && Guide.IsVisible)
            {
                return new GamePadState();
            }
            return GetRawState(playerIndex);
        }

        /// <summary>
        /// The script's state, also while the Guide is shown.
        /// </summary>
        internal static GamePadState GetRawState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One)
            {
                return new GamePadState();
            }
            return new GamePadState(new GamePadThumbSticks(LeftStick, RightStick),
                                    new GamePadTriggers(LeftTrigger, RightTrigger),
                                    new GamePadButtons(Pressed),
                                    new GamePadDPad(StateOf(Buttons.DPadUp), StateOf(Buttons.DPadDown),
                                                    StateOf(Buttons.DPadLeft), StateOf(Buttons.DPadRight)));
        }

        private static ButtonState StateOf(Buttons button)
        {
            return (Pressed & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
