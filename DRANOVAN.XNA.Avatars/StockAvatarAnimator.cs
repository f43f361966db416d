/*
 * An animator that wraps a built-in XNA AvatarAnimation for one preset and forwards length,
 * position, bone transforms and updates to it. Its AnimationID is either given explicitly or
 * derived from the preset, which lets stock clips share the ID space that
 * AvatarAnimationCollection uses for custom clips. The preset-to-ID map folds the eight stand
 * variants into Stand. It also merges each matching female and male idle or emotion preset into
 * one ID, so the gender difference lives in the preset rather than in the ID.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using DRANOVAN.XNA;
using DRANOVAN.XNA.Avatars;

namespace DRANOVAN.XNA.Avatars
{
    public class StockAvatarAnimator : AvatarAnimator
    {
        /// <summary>
        /// Created once in each constructor and never replaced afterwards.
        /// </summary>
        private AvatarAnimation _stockAnimation;


        public override TimeSpan Length
        {
            get
            {
                return _stockAnimation.Length;
            }
        }

        public override TimeSpan CurrentPosition
        {
            get
            {
                return _stockAnimation.CurrentPosition;
            }
            set
            {
                // Writes go straight to the wrapped animation; AvatarAnimationCollection uses this
                // setter to rewind to zero.
                _stockAnimation.CurrentPosition = value;
            }
        }

        /// <summary>
        /// Several presets share one ID. Stand0 through Stand7 all give Stand, and
        /// FemaleIdleCheckNails and MaleIdleStretch both give Idle0. Because the collection allows
        /// one animator per ID, two presets with the same ID cannot play at the same time.
        /// </summary>
        private static AnimationID PresetToID(AvatarAnimationPreset preset)
        {
            switch (preset)
            {
                case AvatarAnimationPreset.Stand0: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand1: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand2: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand3: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand4: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand5: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand6: return AnimationID.Stand;
                case AvatarAnimationPreset.Stand7: return AnimationID.Stand;
                case AvatarAnimationPreset.Clap: return AnimationID.Clap;
                case AvatarAnimationPreset.Wave: return AnimationID.Wave;
                case AvatarAnimationPreset.Celebrate: return AnimationID.Celebrate;
                case AvatarAnimationPreset.FemaleIdleCheckNails: return AnimationID.Idle0;
                case AvatarAnimationPreset.FemaleIdleLookAround: return AnimationID.Idle1;
                case AvatarAnimationPreset.FemaleIdleShiftWeight: return AnimationID.Idle2;
                case AvatarAnimationPreset.FemaleIdleFixShoe: return AnimationID.Idle3;
                case AvatarAnimationPreset.FemaleAngry: return AnimationID.Angry;
                case AvatarAnimationPreset.FemaleConfused: return AnimationID.Confused;
                case AvatarAnimationPreset.FemaleLaugh: return AnimationID.Laugh;
                case AvatarAnimationPreset.FemaleCry: return AnimationID.Cry;
                case AvatarAnimationPreset.FemaleShocked: return AnimationID.Shocked;
                case AvatarAnimationPreset.FemaleYawn: return AnimationID.Yawn;
                case AvatarAnimationPreset.MaleIdleStretch: return AnimationID.Idle0;
                case AvatarAnimationPreset.MaleIdleLookAround: return AnimationID.Idle1;
                case AvatarAnimationPreset.MaleIdleShiftWeight: return AnimationID.Idle2;
                case AvatarAnimationPreset.MaleIdleCheckHand: return AnimationID.Idle3;
                case AvatarAnimationPreset.MaleAngry: return AnimationID.Angry;
                case AvatarAnimationPreset.MaleConfused: return AnimationID.Confused;
                case AvatarAnimationPreset.MaleLaugh: return AnimationID.Laugh;
                case AvatarAnimationPreset.MaleCry: return AnimationID.Cry;
                case AvatarAnimationPreset.MaleSurprised: return AnimationID.Shocked;
                case AvatarAnimationPreset.MaleYawn: return AnimationID.Yawn;
                // An unlisted preset throws ApplicationException while the base constructor
                // arguments are evaluated, before the wrapped animation is created.
                default:
                    throw new ApplicationException("Unknown Animation");
            }
        }

        public StockAvatarAnimator(AvatarAnimationPreset preset,bool isMale,bool looping)
            :base(PresetToID(preset),isMale,looping)
        {
            _stockAnimation = new AvatarAnimation(preset);
        }

        /// <summary>
        /// The ID is taken as given and is not checked against the preset, so any preset can be
        /// filed under any ID.
        /// </summary>
        public StockAvatarAnimator(AnimationID id, AvatarAnimationPreset preset, bool isMale, bool looping)
            : base(id, isMale, looping) 
        {
            _stockAnimation = new AvatarAnimation(preset);
        }


        protected override IList<Matrix> BoneTransforms
        {
            get
            {
                return _stockAnimation.BoneTransforms;
            }
        }

        public override void Update(TimeSpan time)
        {
            // The elapsed time and the base Looping flag are forwarded to AvatarAnimation.Update,
            // which advances the clip.
            _stockAnimation.Update(time, Looping);

        }
    }
}
