using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRANOVAN.XNA.Drawing.Animation
{
    /// <summary>
    /// The skeleton and clips of an animated model, stored in its Tag.
    /// </summary>
    public class SkinningData
    {
        /// <summary>
        /// Only content loading creates this; the serializer sets the private setters marked
        /// [ContentSerializer], so nothing outside can replace the lists.
        /// </summary>
        private SkinningData()
        {
        }

        /// <summary>
        /// Clips keyed by name; the Dictionary indexer throws for a name that is not present.
        /// </summary>
        [ContentSerializer]
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Local transform of each bone, relative to its parent.
        /// </summary>
        [ContentSerializer]
        public List<Matrix> BindPose { get; private set; }

        [ContentSerializer]
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Parent index of each bone; parents come before their children.
        /// </summary>
        [ContentSerializer]
        public List<int> SkeletonHierarchy { get; private set; }
    }
}
