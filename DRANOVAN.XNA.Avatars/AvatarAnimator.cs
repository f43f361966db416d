/*
 * Blends one animation frame into a caller-owned array of bone matrices, limited to a chosen set
 * of bone indices. Subclasses supply the clip length, playback position, per-bone frame matrices
 * and the Update step. The base class keeps the looping flag, animation id, gender flag and the
 * list of influenced bone indices. Callers call Update to advance, then Apply to copy the current
 * frame's matrices for the influenced bones into their array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace DRANOVAN.XNA.Avatars
{
    public abstract class AvatarAnimator
    {

        public abstract TimeSpan Length { get; }

        public abstract TimeSpan CurrentPosition { get; set; }

        protected abstract IList<Matrix> BoneTransforms { get; }

        private bool _looping = false;

        private AnimationID _animationID;

        private bool _isMale = true;

        /// <summary>
        /// Holds bone indices that Apply writes; the constructor fills it with every index from 0
        /// to AvatarRenderer.BoneCount minus one.
        /// </summary>
        public List<int> InfluencedBones = new List<int>();

        public bool Looping
        {
            get { return _looping; }
        }


        public AnimationID AnimationID
        {
            get { return _animationID; }
        }

        public bool IsMale
        {
            get { return _isMale; }
        }

      
        public AvatarAnimator(AnimationID id, bool isMale, bool looping)
        {
            _looping = looping;
            _animationID = id;
            _isMale = isMale;
            ResetInfluncedBones();

        }



        /// <summary>
        /// Check to see if the animation has finished
        /// </summary>
        public bool Finished
        {
            get
            {
                // A looping animation never reports finished, whatever its position.
                if (this._looping == true)
                {
                    return false;
                }

                return this.CurrentPosition >= this.Length;
            }
        }

        public abstract void Update(TimeSpan time);

        public void ResetInfluncedBones()
        {
            InfluencedBones.Clear();
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)

                InfluencedBones.Add(i);

            // Free any leftover memory
            InfluencedBones.TrimExcess();
        }

        public void SetInfluncedBones(AvatarBone bone)
        {

            AvatarBone[] boneArr = new AvatarBone[] { bone };
            SetInfluncedBones(boneArr);
        }
        public void SetInfluncedBones(IList<AvatarBone> bones)
        {

            // Keys remove duplicates, so an index that several chosen bones report is stored once,
            // e.g. bones reporting {3,4} and {4,5} give 3, 4 and 5.
            Dictionary<int, int> tmpBones = new Dictionary<int, int>();
            List<int> list;
            foreach (var bone in bones)
            {

                list = Avatar.FindInfluencedBones(bone);

                foreach (int idx in list)
                {
                    tmpBones[idx] = idx;
                }

            }

            // The previous set is replaced, not extended; an empty input leaves the list empty, so
            // Apply then writes nothing.
            InfluencedBones.Clear();
            foreach (KeyValuePair<int, int> kv in tmpBones)
            {
                InfluencedBones.Add(kv.Key);
            }

            // Free any leftover memory
            InfluencedBones.TrimExcess();
        }

        /// <summary>
        /// Sets the bone transforms to use during the animation currently being played.
        /// </summary>
        /// <param name="boneTransformations">The bone transforms set to the current transforms in the animation</param>
        public void Apply(Matrix[] boneTransformations)
        {
            IList<Matrix> frame = BoneTransforms;

            // Bones outside the list keep whatever matrix the caller's array already held, so
            // several animators can each fill their own bones of one array.
            for (int i = 0; i < this.InfluencedBones.Count; i++)
            {
                // Find the current bone of the influnced bones list
                int bone = this.InfluencedBones[i];

                // Make sure the bone is within the bones bounds.
                if ((bone >= 0) && (bone < boneTransformations.Length))
                {
                    // Set the bone transform.
                    boneTransformations[bone] = frame[bone];
                }
            }

        }
    }
}
