using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRANOVAN.XNA.Avatars
{
    /// <summary>
    /// The transform of one bone at one time of a custom avatar animation.
    /// </summary>
    public class AvatarKeyFrame
    {
        /// <summary>
        /// An index into the player's bone transform array, so it must be below the bind pose
        /// count.
        /// </summary>
        [ContentSerializer]
        public int Bone { get; private set; }

        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        [ContentSerializer]
        public Matrix Transform { get; private set; }

        /// <summary>
        /// Used by the content reader, which fills the private setters. Apart from that, a key
        /// frame never changes after it is built.
        /// </summary>
        private AvatarKeyFrame()
        {
        }

        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
}
