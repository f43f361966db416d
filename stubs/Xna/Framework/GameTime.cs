// Stand-in for the XNA Framework 3.1 game loop (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Frames run at a fixed 1/60 s, so real time and game time are the same.
    /// </summary>
    public class GameTime
    {
        internal GameTime()
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
    }
}
