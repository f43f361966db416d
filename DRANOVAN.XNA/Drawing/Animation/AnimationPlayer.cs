/*
 * Plays one AnimationClip on a skeleton described by SkinningData. StartClip must come before
 * Update, which reads the current clip. Each update moves a keyframe cursor forward through the
 * time-sorted keyframes, writing local bone transforms over the bind pose. It then composes these
 * down the hierarchy, with a root transform, into world transforms.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Drawing.Animation
{
    /// <summary>
    /// Plays a clip over a skeleton and gives each bone's world transform.
    /// </summary>
    public class AnimationPlayer
    {
        #region Data
        /// <summary>
        /// Source of the bind pose and hierarchy; both arrays are sized to its bone count.
        /// </summary>
        private readonly SkinningData _skinningData;
        /// <summary>
        /// Local transforms; bones not keyed since the last reset keep the bind pose.
        /// </summary>
        private readonly Matrix[] _boneTransforms;
        private readonly Matrix[] _worldTransforms;
        private AnimationClip _currentClip;
        private TimeSpan _currentTime;
        /// <summary>
        /// Next keyframe not yet applied.
        /// </summary>
        private int _currentKeyframe;
        #endregion

        public AnimationPlayer(SkinningData skinningData)
        {
            _skinningData = skinningData;
            _boneTransforms = new Matrix[skinningData.BindPose.Count];
            _worldTransforms = new Matrix[skinningData.BindPose.Count];
        }

        public void StartClip(AnimationClip clip)
        {
            _currentClip = clip;
            _currentTime = TimeSpan.Zero;
            _currentKeyframe = 0;
            // Resets the pose, so the new clip starts from rest rather than from the previous
            // clip's last frame.
            _skinningData.BindPose.CopyTo(_boneTransforms, 0);
        }

        /// <summary>
        /// Moves the clip to the given time (or on by it, wrapping round the clip's end) and works out
        /// the world transforms.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
        }

        /// <summary>
        /// Returns the internal array itself, so its contents change with every Update.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return _worldTransforms;
        }

        private void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (relativeToCurrentTime)
            {
                // In relative mode, the time passed in is an offset from the current time.
                time += _currentTime;
            }
            long duration = _currentClip.Duration.Ticks;
            // Every time is wrapped, absolute ones too: for a 2 s clip, 5 s becomes 1 s. A
            // zero-length clip stays at zero.
            time = duration > 0 ? TimeSpan.FromTicks(time.Ticks % duration) : TimeSpan.Zero;

            // Going backward, including after a wrap, replays from the first keyframe over a fresh
            // bind pose.
            if (time < _currentTime)
            {
                _currentKeyframe = 0;
                _skinningData.BindPose.CopyTo(_boneTransforms, 0);
            }
            _currentTime = time;

            IList<Keyframe> keyframes = _currentClip.Keyframes;
            // Applies every keyframe at or before the current time and stops at the first later
            // one, which relies on the time order.
            while (_currentKeyframe < keyframes.Count)
            {
                Keyframe keyframe = keyframes[_currentKeyframe];
                if (keyframe.Time > _currentTime)
                {
                    break;
                }
                _boneTransforms[keyframe.Bone] = keyframe.Transform;
                _currentKeyframe++;
            }
        }

        private void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Bone 0 is the root and the only bone given rootTransform directly. Each parent index
            // must be below its child's: bone 1 with parent 0 gets local1 * local0 * root.
            _worldTransforms[0] = _boneTransforms[0] * rootTransform;
            for (int bone = 1; bone < _worldTransforms.Length; bone++)
            {
                int parent = _skinningData.SkeletonHierarchy[bone];
                _worldTransforms[bone] = _boneTransforms[bone] * _worldTransforms[parent];
            }
        }
    }
}
