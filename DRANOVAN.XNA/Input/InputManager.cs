/*
 * Keeps one GameController per player index and, on each Update, refreshes all four and merges
 * their newly pressed buttons into ButtonsPressed. Update should run once per frame, because each
 * controller finds its new presses by comparing against the state it read on the previous call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRANOVAN.XNA.Input
{
    /// <summary>
    /// The four controllers, read once a frame.
    /// </summary>
    public class InputManager
    {
        #region Constructor

        internal InputManager()
        {
            Controllers = new GameController[4];
            for (int i = 0; i < Controllers.Length; i++)
            {
                // The cast maps 0 to 3 onto PlayerIndex.One to PlayerIndex.Four.
                Controllers[i] = new GameController((PlayerIndex)i);
            }
        }

        #endregion

        #region Properties

        public GameController[] Controllers { get; private set; }

        /// <summary>
        /// Buttons newly pressed this frame on any controller.
        /// </summary>
        public GamePadButtons ButtonsPressed { get; private set; }

        #endregion

        #region Methods

        internal void Update()
        {
            Buttons pressed = 0;
            foreach (GameController controller in Controllers)
            {
                controller.Update();
                // OR-ing the flags loses which pad pressed what: A on pad one and B on pad three
                // gives A|B.
                pressed |= controller.Pressed;
            }
            ButtonsPressed = new GamePadButtons(pressed);
        }

        #endregion
    }
}
