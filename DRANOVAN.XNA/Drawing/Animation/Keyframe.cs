using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRANOVAN.XNA.Drawing.Animation
{
    /// <summary>
    /// The local transform of one bone from a given time of a clip.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Only content loading builds keyframes; the serializer fills the private setters marked
        /// [ContentSerializer].
        /// </summary>
        private Keyframe()
        {
        }

        [ContentSerializer]
        public int Bone { get; private set; }

        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        [ContentSerializer]
        public Matrix Transform { get; private set; }
    }
}
