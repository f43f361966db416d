/*
 * Exercises the avatar animation library through one animation manager that is loaded from the
 * Content folder on first use and then shared by every test in the class, so animators taken from
 * its pools in one test stay out of them for the others. The tests check three things: the pool
 * hands out a fresh animator until one is recycled; a reversed custom clip plays its keyframes
 * from last to first and then stops; and a queued play-animation action holds back the next queued
 * state until its clip has run out.
 */
using System;
using System.Collections.Generic;
using DRANOVAN.XNA.Avatars;
using DRANOVAN.XNA.Avatars.Actions;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Games;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// The avatar library: the animation manager's pools, custom clips and the play-animation action.
    /// </summary>
    public class AvatarAnimationTests
    {
        private static readonly TimeSpan Frame = TimeSpan.FromSeconds(1.0 / 60);
        private static AvatarAnimationManager _manager;

        /// <summary>
        /// Created on first read and kept in a static field, because xUnit builds a new test-class
        /// instance for each test and the content should be loaded only once.
        /// </summary>
        private static AvatarAnimationManager Manager
        {
            get
            {
                if (_manager == null)
                {
                    ContentManager content = new Game().Content;
                    content.RootDirectory = "Content";
                    _manager = AvatarAnimationManager.Load(content);
                }
                return _manager;
            }
        }

        [Fact]
        public void ManagerHandsOutEachAnimatorOnceAndReusesWhatIsGivenBack()
        {
            // Neither animator has been given back before the second request, so the pool has to
            // hand out a distinct object.
            AvatarAnimator first = Manager.GetAnimation(AnimationID.Win2, true);
            AvatarAnimator second = Manager.GetAnimation(AnimationID.Win2, true);

            Assert.NotSame(first, second);
            Assert.Equal(AnimationID.Win2, second.AnimationID);
            Assert.False(second.Looping);

            // Once second is recycled, the very next request for the same ID gets that same object
            // back rather than a new one.
            Manager.RecycleAnimation(second);
            Assert.Same(second, Manager.GetAnimation(AnimationID.Win2, true));
        }

        [Fact]
        public void ReversedClipStartsAtTheLastKeyframeAndEndsAtTheFirst()
        {
            // Both matrices share the same translation and differ only in the sign of the X
            // rotation, so the wrist bone shows which keyframe was applied.
            Matrix raised = Matrix.CreateRotationX(1) * Matrix.CreateTranslation(0, -0.25f, 0);
            Matrix lowered = Matrix.CreateRotationX(-1) * Matrix.CreateTranslation(0, -0.25f, 0);
            CustomAvatarAnimationData clip = new CustomAvatarAnimationData("Lift", TimeSpan.FromSeconds(1), new List<AvatarKeyFrame>
            {
                new AvatarKeyFrame((int)AvatarBone.RightWrist, TimeSpan.Zero, lowered),
                new AvatarKeyFrame((int)AvatarBone.RightWrist, TimeSpan.FromSeconds(1), raised)
            });
            CustomAvatarAnimator reversed = new CustomAvatarAnimator(AnimationID.Throw, clip, true, false, true);
            Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];

            // At position zero a forward clip would give lowered; the reversed one gives the
            // keyframe stored at one second.
            reversed.CurrentPosition = TimeSpan.Zero;
            reversed.Apply(bones);
            Assert.Equal(raised, bones[(int)AvatarBone.RightWrist]);

            // Two seconds is past the one-second clip, so the position ends on the first keyframe
            // and the animator reports Finished instead of wrapping around.
            reversed.Update(TimeSpan.FromSeconds(2));
            reversed.Apply(bones);
            Assert.Equal(lowered, bones[(int)AvatarBone.RightWrist]);
            Assert.True(reversed.Finished);
        }

        /// <summary>
        /// Records only that it was started and then keeps the base start behaviour; the test uses
        /// it to see when the queue has moved past the action before it.
        /// </summary>
        private sealed class Marker : State
        {
            public bool Started;

            protected override void OnStart(Entity entity)
            {
                Started = true;
                base.OnStart(entity);
            }
        }

        [Fact]
        public void PlayAnimationActionWaitsForTheClipToEnd()
        {
            // The length is read from an animator of the same ID taken from the shared pool, which
            // is not recycled afterwards.
            TimeSpan length = Manager.GetAnimation(AnimationID.Defeat5, true).Length;
            Scene scene = new Scene();
            Avatar avatar = new Avatar(Manager, true);
            scene.Children.Add(avatar);
            avatar.CurrentAnimations.Add(AnimationID.Stand);
            Marker after = new Marker();
            avatar.ActionQueue.Enqueue(new PlayAnimationAction(AnimationID.Defeat5, true, true));
            avatar.ActionQueue.Enqueue(after);

            int frames = 0;
            // Each pass advances the scene by one sixtieth of a second, with total time frames/60;
            // the 1000-frame cap, about 16.7 s, ends the loop if the marker never starts.
            while (!after.Started && frames < 1000)
            {
                frames++;
                scene.Update(new GameTime(Frame * frames, Frame, Frame * frames, Frame));
            }

            // The marker must start no earlier than the clip's length and at most 0.1 s, six
            // frames, later; for a 2 s clip that is between frame 120 and frame 126.
            Assert.InRange(frames * Frame.TotalSeconds, length.TotalSeconds, length.TotalSeconds + 0.1);
            // Exclusive: the clip replaced what was playing.
            AvatarAnimator playing = Assert.Single(avatar.CurrentAnimations);
            Assert.Equal(AnimationID.Defeat5, playing.AnimationID);
        }
    }
}
