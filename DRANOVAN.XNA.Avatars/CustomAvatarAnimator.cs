/*
 * An animator that plays keyframe data through a CustomAvatarAnimationPlayer, either forward or
 * reversed, and shifted by an optional start offset. Both constructors build the keyframe list the
 * same way. The reversed list walks the keyframes back to front and mirrors each time as Length
 * minus Time. Length and CurrentPosition are reported relative to the offset, so callers see zero
 * at the offset point of the clip.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;



namespace DRANOVAN.XNA.Avatars
{
    public class CustomAvatarAnimator:AvatarAnimator
    {
        private CustomAvatarAnimationPlayer _customAnimation;

        public CustomAvatarAnimator(AnimationID id,CustomAvatarAnimationData anim,bool isMale,bool looping,bool reversed)
            : base(id,isMale,looping)
        {
            _offset = TimeSpan.Zero;
            List<AvatarKeyFrame> keyframes;
            if (reversed)
            {
                keyframes = new List<AvatarKeyFrame>();
                // Example: with a Length of 2s, a keyframe at 0.5s becomes 1.5s. Walking backwards
                // keeps the new times ascending if the source times were ascending.
                for (int i = (anim.Keyframes.Count - 1); i >= 0; i--)
                {
                    AvatarKeyFrame keyFrame = anim.Keyframes[i];
                    keyFrame = new AvatarKeyFrame(keyFrame.Bone,anim.Length - keyFrame.Time, keyFrame.Transform);
                    keyframes.Add(keyFrame);
                }

            }
            else
                keyframes = anim.Keyframes;

            _customAnimation = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, keyframes);

        }

        public CustomAvatarAnimator(AnimationID id, CustomAvatarAnimationData anim, bool isMale, bool looping,TimeSpan offset, bool reversed)
            : base(id, isMale, looping)
        {
            _offset = TimeSpan.Zero;
            _offset = offset;
            List<AvatarKeyFrame> keyframes;
            if (reversed)
            {
                keyframes = new List<AvatarKeyFrame>();
                for (int i = (anim.Keyframes.Count - 1); i >= 0; i--)
                {
                    AvatarKeyFrame keyFrame = anim.Keyframes[i];
                    keyFrame = new AvatarKeyFrame(keyFrame.Bone, anim.Length - keyFrame.Time, keyFrame.Transform);
                    keyframes.Add(keyFrame);
                }

            }
            else
                keyframes = anim.Keyframes;

            _customAnimation = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, keyframes);
        }

        protected override IList<Matrix> BoneTransforms
        {
            get { return _customAnimation.BoneTransforms;}
        }

        public override void Update(TimeSpan time)
        {
            // The elapsed time is passed to the player together with the base Looping flag.
            _customAnimation.Update(time, Looping);
        }

        public override TimeSpan Length
        {
            // Example: a 3s clip with a 1s offset reports a Length of 2s.
            get { return _customAnimation.Length - _offset; }
        }

        public override TimeSpan CurrentPosition
        {
            get
            {
                return _customAnimation.CurrentPosition - _offset;
            }
            set
            {
                // Setting zero seeks to the offset, so the rewind done by
                // AvatarAnimationCollection starts the clip at the offset, not at its true
                // beginning.
                _customAnimation.CurrentPosition = value + _offset;
            }
        }

        TimeSpan _offset;
    }
}
