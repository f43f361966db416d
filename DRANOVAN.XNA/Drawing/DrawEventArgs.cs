/*
 * Event data that carries the graphics device to draw handlers, set once in the constructor.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing
{
    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(GraphicsDevice device)
        {
            Device = device;
        }

        public GraphicsDevice Device { get; private set; }
    }
}
