/*
 * Holds a named custom avatar clip that the content pipeline fills in: its length and a list of
 * key frames. The private constructor and setters let the ContentSerializer build the object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace DRANOVAN.XNA.Avatars
{
    /// <summary>
    /// A custom avatar animation clip, loaded from content: key frames sorted by time.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        [ContentSerializer]
        public string Name { get; private set; }

        [ContentSerializer]
        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Must be sorted by Time, because CustomAvatarAnimationPlayer walks it forward and stops
        /// at the first later frame.
        /// </summary>
        [ContentSerializer]
        public List<AvatarKeyFrame> Keyframes { get; private set; }

        private CustomAvatarAnimationData()
        {
        }

        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }
    }
}
