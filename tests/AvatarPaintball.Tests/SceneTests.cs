/*
 * Each test builds a Scene by hand or runs the whole game through GamePlay, drives it frame by
 * frame and records what entities and actions observe into plain lists, then compares those lists
 * with the expected order. RunFrames feeds Scene.Update a fixed 60 Hz clock, so frame counts turn
 * directly into seconds. Small entity and State subclasses log their own hooks. Those logs show
 * when motion, collision and each queued action happen within a frame.
 */
using System;
using System.Collections.Generic;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Games;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// The scene graph's update pass: motion, the collision pass after it, and the action queue; its draw passes.
    /// </summary>
    public class SceneTests
    {
        /// <summary>
        /// One sixtieth of a second; 60 frames make exactly one simulated second, which the motion
        /// assertions depend on.
        /// </summary>
        private static readonly TimeSpan Frame = TimeSpan.FromSeconds(1.0 / 60);

        private static void RunFrames(Scene scene, int frames)
        {
            for (int i = 1; i <= frames; i++)
            {
                // Total time starts at one Frame, not zero, and grows by one Frame per call;
                // elapsed time is always one Frame, and real time mirrors game time.
                scene.Update(new GameTime(Frame * i, Frame, Frame * i, Frame));
            }
        }

        [Fact]
        public void VelocityFollowsTheEntityTurnNotItsScaleAndAccelerationBendsIt()
        {
            Scene scene = new Scene();
            Entity runner = new Entity();
            runner.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2);
            // A scale of 3 must not stretch the velocity: the expected X is -2, not -6.
            runner.LocalScale = new Vector3(3, 3, 3);
            runner.LocalVelocity = new Vector3(0, 0, -2);
            Entity ball = new Entity();
            ball.LocalVelocity = new Vector3(0, 0, -10);
            // With gravity as the only acceleration, Y velocity after 60 frames should equal 60 ×
            // (1/60) × gravity, which the assertion expects to be -9.8.
            ball.WorldAcceleration = scene.Gravity;
            scene.Children.Add(runner);
            scene.Children.Add(ball);

            RunFrames(scene, 60);

            // Forward (-Z) turned a quarter left is -X; two metres in one second.
            Assert.Equal(-2f, runner.WorldPosition.X, 3);
            // The runner's speed lies wholly along X after the turn, so Z stays at zero.
            Assert.Equal(0f, runner.WorldPosition.Z, 3);
            Assert.Equal(-10f, ball.WorldPosition.Z, 3);
            Assert.Equal(-9.8f, ball.WorldVelocity.Y, 3);
            // Stepwise integration lands near the continuous -4.9: updating velocity before
            // position sums 1..60 steps, giving -9.8 × 1830 / 3600 ≈ -4.98; updating position
            // first sums 0..59, giving ≈ -4.82; the range accepts either.
            Assert.InRange(ball.WorldPosition.Y, -5.1f, -4.8f);
        }

        /// <summary>
        /// An entity that both hits and can be hit; it logs every update and every collision it is
        /// told about.
        /// </summary>
        private sealed class Probe : Entity
        {
            public readonly List<string> Log;

            public Probe(List<string> log)
            {
                Log = log;
                Collider = true;
                Collidee = true;
            }

            protected override void OnUpdate(GameTime gameTime)
            {
                Log.Add("update " + Name);
                base.OnUpdate(gameTime);
            }

            public override bool ResolveCollsion(Entity e, out Plane collsionPlane)
            {
                collsionPlane = new Plane(Vector3.Up, 0);
                // Only the name decides the hit, so the undecorated "decoration" entity, also
                // named "wall" but not a Collidee, must be filtered out by the scene itself for
                // the expected log to hold.
                return e.Name == "wall";
            }

            public override void OnCollisionWith(Entity e, Plane collsionPlane)
            {
                Log.Add(Name + " hit " + e.Name);
            }
        }

        [Fact]
        public void CollidersResolveAgainstCollideesAfterEveryoneHasMoved()
        {
            List<string> log = new List<string>();
            Scene scene = new Scene();
            Probe ball = new Probe(log) { Name = "ball" };
            Entity wall = new Entity { Name = "wall", Collidee = true };
            Entity decoration = new Entity { Name = "wall" };
            Probe late = new Probe(log) { Name = "late" };
            scene.Children.Add(ball);
            scene.Children.Add(wall);
            scene.Children.Add(decoration);
            // Nesting late under wall makes it update through wall's children, so its log entry
            // shows that the whole tree moves before any collision is resolved.
            wall.Children.Add(late);

            RunFrames(scene, 1);

            // Both updates come before both hits, and no hit appears for the decoration or between
            // the two probes, whose names are not "wall".
            Assert.Equal(new[] { "update ball", "update late", "ball hit wall", "late hit wall" }, log);
        }

        private sealed class Step : State
        {
            private readonly List<string> _log;
            private readonly string _name;
            private readonly int _ticksNeeded;
            private int _ticks;

            public Step(List<string> log, string name, int ticksNeeded)
            {
                _log = log;
                _name = name;
                _ticksNeeded = ticksNeeded;
            }

            public override bool Complete
            {
                // A Step with zero ticks needed defers to the base completion rule; otherwise it
                // completes once it has ticked the required number of times.
                get { return _ticksNeeded == 0 ? base.Complete : _ticks >= _ticksNeeded; }
            }

            protected override void OnStart(Entity entity)
            {
                _log.Add(_name + " start");
                base.OnStart(entity);
            }

            protected override void OnTick(DRANOVANGame game, Entity entity, GameTime deltaT)
            {
                _ticks++;
                _log.Add(_name + " tick");
            }
        }

        private sealed class Actor : Entity
        {
            public readonly List<string> Log = new List<string>();

            /// <summary>
            /// In the expected log "started" follows the step's own "start", so this hook fires
            /// after the action's OnStart.
            /// </summary>
            protected override void OnActionStarted(State action)
            {
                Log.Add("started");
            }
        }

        [Fact]
        public void ActionsRunOneAfterAnotherEachUntilComplete()
        {
            Scene scene = new Scene();
            Actor actor = new Actor();
            scene.Children.Add(actor);
            actor.ActionQueue.Enqueue(new Step(actor.Log, "wait", 2));
            actor.ActionQueue.Enqueue(new Step(actor.Log, "instant", 0));
            actor.ActionQueue.Enqueue(new Step(actor.Log, "last", 5));

            RunFrames(scene, 4);

            // One action starts per frame: frame 1 starts and ticks wait, frame 2 ticks wait to
            // its second tick, frame 3 starts and ticks instant, and frame 4 starts and ticks
            // last.
            Assert.Equal(new[]
            {
                "wait start", "started", "wait tick",
                "wait tick",
                "instant start", "started", "instant tick",
                "last start", "started", "last tick"
            }, actor.Log);

            // last has ticked once of its five; after the reset two more frames add nothing, so
            // the count stays at ten.
            actor.ResetActions();
            RunFrames(scene, 2);
            Assert.Equal(10, actor.Log.Count);
        }

        private sealed class BlendProbe : Entity
        {
            public readonly List<bool> Blending = new List<bool>();

            public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
            {
                // Records whether alpha blending is on at the moment this entity is drawn.
                Blending.Add(device.RenderState.AlphaBlendEnable);
            }
        }

        [Fact]
        public void TheAlphaSortedPassBlendsAndTheOpaquePassDoesNot()
        {
            using (GamePlay play = new GamePlay())
            {
                BlendProbe opaque = new BlendProbe();
                BlendProbe transparent = new BlendProbe { AlphaSort = true };
                // Both probes are added on the round's first frame, and the five waited frames
                // give the draw passes time to run.
                play.Run(GamePlay.ToPracticeRound + "wait 5\n", g => GamePlay.OnRoundFrame(g, 1, () =>
                {
                    g._gameScreen.Scene.Children.Add(opaque);
                    g._gameScreen.Scene.Children.Add(transparent);
                }));

                Assert.NotEmpty(opaque.Blending);
                Assert.DoesNotContain(true, opaque.Blending);
                Assert.NotEmpty(transparent.Blending);
                Assert.DoesNotContain(false, transparent.Blending);
            }
        }
    }
}
