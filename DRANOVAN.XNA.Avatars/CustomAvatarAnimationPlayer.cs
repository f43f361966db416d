/*
 * Plays a custom clip forward over the shared avatar skeleton, keeping a pose array and a cursor
 * into the time-sorted key frames. Moving forward applies only the frames passed since the last
 * step. Moving backward resets the pose to the bind pose and replays the frames from the first
 * one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Avatars
{
    /// <summary>
    /// Plays a custom avatar animation: the local bone transforms of the bind pose,
    /// each bone replaced by its latest key frame at the current position.
    /// </summary>
    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData
    {
        /// <summary>
        /// Local bone transforms sized to the shared bind pose; a bone with no frame applied yet
        /// keeps its bind transform.
        /// </summary>
        private Matrix[] _boneTransforms;
        /// <summary>
        /// Index of the next key frame not yet applied.
        /// </summary>
        private int _currentKeyframe;
        private TimeSpan _currentPosition;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
            : base(name, length, keyframes)
        {
            _boneTransforms = new Matrix[Avatar.BindPose.Count];
            CurrentPosition = TimeSpan.Zero;
        }

        public IList<Matrix> BoneTransforms
        {
            get { return _boneTransforms; }
        }

        public TimeSpan CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                // Any position is reached by rebuilding from scratch, which replays every frame up
                // to it.
                Avatar.BindPose.CopyTo(_boneTransforms, 0);
                _currentKeyframe = 0;
                _currentPosition = value;
                ApplyKeyframes();
            }
        }

        public void Update(TimeSpan timeSpan, bool loop)
        {
            TimeSpan position = _currentPosition + timeSpan;
            // Looping wraps by modulo: with a length of 2 s, a position of 2.5 s becomes 0.5 s.
            // Without looping, or with a zero length, the position is clamped at Length.
            if (loop && Length > TimeSpan.Zero)
            {
                position = TimeSpan.FromTicks(position.Ticks % Length.Ticks);
            }
            else if (position > Length)
            {
                position = Length;
            }

            // A wrap lands before the current position, so the pose is rebuilt through the setter;
            // otherwise only the newer frames are applied.
            if (position < _currentPosition)
            {
                CurrentPosition = position;
            }
            else
            {
                _currentPosition = position;
                ApplyKeyframes();
            }
        }

        private void ApplyKeyframes()
        {
            // Applies every frame at or before the position, including one exactly at it.
            while (_currentKeyframe < Keyframes.Count && Keyframes[_currentKeyframe].Time <= _currentPosition)
            {
                AvatarKeyFrame keyframe = Keyframes[_currentKeyframe];
                _boneTransforms[keyframe.Bone] = keyframe.Transform;
                _currentKeyframe++;
            }
        }
    }
}
