/*
 * A State step that adds one animation to an Avatar and, if told to wait, stays incomplete until
 * that animation reports Finished. OnStart can clear the avatar's current animations first and
 * adds the ID only if it is absent. OnTick rechecks the avatar's animators and sets the flag that
 * Complete reads.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using DRANOVAN.XNA.Drawing;

namespace DRANOVAN.XNA.Avatars.Actions
{
    public class PlayAnimationAction : State
    {
        private AnimationID _animID;
        private bool wait;
        private bool _exclusive;
        private bool _finished;

        public AnimationID AnimationID { get { return _animID; } }

        public override bool Complete
        {
            get
            {
                // A waiting action is not complete before its first tick, because _finished starts
                // false.
                return !wait || _finished;
            }
        }

        public PlayAnimationAction(AnimationID anim, bool waitForAnimation,bool exclusive)
        {
            _exclusive = exclusive;
            wait = waitForAnimation;
            _animID = anim;
        }

        protected override void OnStart(Entity entity)
        {
            Avatar avatar = ((Avatar)entity);
            if (_exclusive)
                avatar.CurrentAnimations.Clear();
            if (!avatar.CurrentAnimations.Contains(_animID))
                avatar.CurrentAnimations.Add(_animID);
            base.OnStart(entity);
        }

        protected override void OnTick(DRANOVAN.XNA.Games.DRANOVANGame game, Entity entity, GameTime deltaT)
        {
            // The action counts as finished unless a matching animator is still running, so an ID
            // that was removed from the list also ends the wait.
            _finished = true;           
            if (wait)
            {
                Avatar avatar = ((Avatar)entity);
                foreach (AvatarAnimator anim in avatar.CurrentAnimations)
                {
                    if (anim.AnimationID == _animID)
                    {
                        if (anim.Finished)
                            break;
                        _finished = false;
                        break;
                    }
                }
            }
        }
    }
}
