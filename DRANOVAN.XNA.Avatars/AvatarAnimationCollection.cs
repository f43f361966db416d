/*
 * A notifying list of the animators applied to one avatar, where no two animators may share an
 * AnimationID. The ID-based Add and Insert fetch animators from an AvatarAnimationManager using
 * the avatar's IsMale. The clear, remove and replace hooks hand animators back to that manager
 * through RecycleAnimation. Animators passed to the insert and set hooks are rewound to zero.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using DRANOVAN.XNA.Collections;

namespace DRANOVAN.XNA.Avatars
{
    public class AvatarAnimationCollection:NotifyList<AvatarAnimator>
    {
        protected override void OnClear()
        {
            foreach (AvatarAnimator anim in this)
                _animationManager.RecycleAnimation(anim);
            base.OnClear();
        }
        protected override void OnValidate(AvatarAnimator value)
        {
            // A duplicate ID throws ApplicationException, which is why PlayAnimationAction checks
            // Contains before calling Add.
            if (this.Contains(value.AnimationID))
                throw new ApplicationException("Only One Animation per Id in the list");
            base.OnValidate(value);
        }
        protected override void OnRemove(int index, AvatarAnimator value)
        {
            base.OnRemove(index, value);
            _animationManager.RecycleAnimation(value);
        }
        protected override void OnSet(int index, AvatarAnimator oldValue, AvatarAnimator newValue)
        {
            base.OnSet(index, oldValue, newValue);
            // The incoming animator restarts from its beginning, and the replaced one goes back to
            // the manager.
            newValue.CurrentPosition = TimeSpan.Zero;
            _animationManager.RecycleAnimation(oldValue);
        }
        protected override void OnInsert(int index, AvatarAnimator value)
        {
            value.CurrentPosition = TimeSpan.Zero;
            base.OnInsert(index, value);
        }

        public AvatarAnimationCollection(Avatar avatar, AvatarAnimationManager animmanager)
        {
            _avatar = avatar;
            _animationManager = animmanager;
        }

        

        public int IndexOf(AnimationID id)
        {
            for (int i = 0; i < this.Count; i++)
            {
                AvatarAnimator anim = this[i];
                if (anim.AnimationID == id)
                {
                    return i;
                }
            }
            // Contains and Remove treat -1 as meaning the ID is absent.
            return (-1);
        }
        public void Insert(int index, AnimationID id)
        {
            base.Insert(index, _animationManager.GetAnimation(id, _avatar.IsMale));
        }

        public void Add(AnimationID id)
        {
            base.Add(_animationManager.GetAnimation(id, _avatar.IsMale));
        }

        public bool Contains(AnimationID id)
        {
            return this.IndexOf(id) >= 0;
        }

        public bool Remove(AnimationID id)
        {
            int index = IndexOf(id);
            if (index < 0)
                return false;
            this.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// _avatar supplies IsMale for fetching animations, and _animationManager both provides and
        /// recycles the animators.
        /// </summary>
        Avatar _avatar;
        AvatarAnimationManager _animationManager;
    }
}
