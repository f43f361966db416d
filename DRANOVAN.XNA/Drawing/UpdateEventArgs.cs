/*
 * Passes the frame's GameTime to handlers of a screen's Updating event.
 */
using System;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(GameTime gameTime)
        {
            GameTime = gameTime;
        }

        public GameTime GameTime { get; private set; }
    }
}
