/*
 * Event data holding a GameController and a GameTime, both given to the constructor and read-only
 * from outside the class.
 */
using System;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Input
{
    public class ControllerInputEventArgs : EventArgs
    {
        public ControllerInputEventArgs(GameController controller, GameTime gameTime)
        {
            Controller = controller;
            GameTime = gameTime;
        }

        public GameController Controller { get; private set; }

        public GameTime GameTime { get; private set; }
    }
}
