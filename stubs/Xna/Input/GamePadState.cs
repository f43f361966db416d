// Stand-in for the XNA Framework 3.1 input (Windows / Xbox 360 only), written for this project from its callers.

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// XNA's GamePadButtons also has BigButton and LeftStick properties, which this stub lacks,
    /// though both flags can still be held in _buttons and seen through IsButtonDown.
    /// </summary>
    public struct GamePadButtons
    {
        internal readonly Buttons _buttons;

        public GamePadButtons(Buttons buttons)
        {
            _buttons = buttons;
        }

        #region Properties
        public ButtonState A { get { return StateOf(Buttons.A); } }
        public ButtonState B { get { return StateOf(Buttons.B); } }
        public ButtonState X { get { return StateOf(Buttons.X); } }
        public ButtonState Y { get { return StateOf(Buttons.Y); } }
        public ButtonState Back { get { return StateOf(Buttons.Back); } }
        public ButtonState Start { get { return StateOf(Buttons.Start); } }
        public ButtonState LeftShoulder { get { return StateOf(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return StateOf(Buttons.RightShoulder); } }
        public ButtonState RightStick { get { return StateOf(Buttons.RightStick); } }
        #endregion

        private ButtonState StateOf(Buttons button)
        {
            return (_buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadDPad
    {
        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
            : this()
        {
            Up = upValue;
            Down = downValue;
            Left = leftValue;
            Right = rightValue;
        }

        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
            : this()
        {
            Left = leftThumbstick;
            Right = rightThumbstick;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float leftTrigger, float rightTrigger)
            : this()
        {
            Left = leftTrigger;
            Right = rightTrigger;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    /// <summary>
    /// XNA's GamePadState also reports IsConnected and PacketNumber; this stub has neither, so a
    /// default value cannot be told apart from an idle pad.
    /// </summary>
    public struct GamePadState
    {
        public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
            : this()
        {
            ThumbSticks = thumbSticks;
            Triggers = triggers;
            Buttons = buttons;
            DPad = dPad;
        }

        #region Properties
        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        #endregion

        public bool IsButtonDown(Buttons button)
        {
            Buttons down = Buttons._buttons;
            down |= DPad.Up == ButtonState.Pressed ? Input.Buttons.DPadUp : 0;
            down |= DPad.Down == ButtonState.Pressed ? Input.Buttons.DPadDown : 0;
            down |= DPad.Left == ButtonState.Pressed ? Input.Buttons.DPadLeft : 0;
            down |= DPad.Right == ButtonState.Pressed ? Input.Buttons.DPadRight : 0;
            return (down & button) == button;
        }
    }
}
