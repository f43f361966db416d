using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace DRANOVAN.XNA.Drawing.Animation
{
    /// <summary>
    /// An animation: keyframes for every animated bone, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        /// <summary>
        /// Instances come only from the content reader.
        /// </summary>
        private AnimationClip()
        {
        }

        [ContentSerializer]
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Must be sorted by ascending Time, because the player stops at the first later frame.
        /// </summary>
        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }
    }
}
