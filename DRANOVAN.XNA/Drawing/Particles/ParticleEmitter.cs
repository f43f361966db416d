/*
 * Simulates particles for one emitter entity: each update ages and moves the live particles, then,
 * while emitting, spawns new ones along the path the emitter moved since the last update. Particle
 * positions are kept in world space, so moving the emitter does not drag existing particles along.
 * Settings come from the shared ParticleEffect, while the burst timer, the fractional spawn carry
 * and the previous position belong to each emitter. Scene gathers the visible emitters and calls
 * DrawParticles after the models are drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing.Particles
{
    /// <summary>
    /// Emits the particles of a ParticleEffect from its world position. The particles live in world
    /// space; the scene draws them as camera-facing sprites.
    /// </summary>
    public class ParticleEmitter : Entity
    {
        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            /// <summary>
            /// Velocity picked up from gravity, kept apart from Velocity so the VelocityEnd factor
            /// slows the launch speed but not the fall.
            /// </summary>
            public Vector3 Fall;
            public float Age;
            public float StartSize;
            public float EndSize;
            public Color Color;
        }

        #region Data
        private static readonly Random Random = new Random();

        private readonly ParticleEffect _effect;
        private readonly List<Particle> _particles = new List<Particle>();
        private bool _emitting;
        /// <summary>
        /// Set once emission has run, so DieAfterEmmision does not remove an emitter that was never
        /// switched on.
        /// </summary>
        private bool _hasEmitted;
        private TimeSpan _burstLeft;
        /// <summary>
        /// Fractional particle count carried between updates, so low rates still emit over several
        /// frames.
        /// </summary>
        private float _pending;
        private bool _hasPreviousPosition;
        /// <summary>
        /// World position at the previous update; new particles are spread from here to the current
        /// position, and the difference gives the emitter velocity.
        /// </summary>
        private Vector3 _previousPosition;
        #endregion

        internal ParticleEmitter(ParticleEffect effect)
        {
            _effect = effect;
            EntityColor = Color.White;
        }

        #region Public Interface
        /// <summary>
        /// Setting it starts (or restarts) a burst of EmmissionTime, after which it switches itself off;
        /// with no EmmissionTime it emits until switched off.
        /// </summary>
        public bool Emitting
        {
            get { return _emitting; }
            set
            {
                _emitting = value;
                // Switching on resets the burst timer even while already emitting; switching off
                // leaves the remaining time, which the next switch-on overwrites.
                if (value)
                {
                    _burstLeft = _effect.EmmissionTime;
                }
            }
        }

        /// <summary>
        /// Tints every particle.
        /// </summary>
        public Color EntityColor { get; set; }

        /// <summary>
        /// Drops the live particles and restarts the timers.
        /// </summary>
        public void Reset()
        {
            _particles.Clear();
            _burstLeft = _effect.EmmissionTime;
            _pending = 0;
            _hasEmitted = false;
            _hasPreviousPosition = false;
        }

        /// <summary>
        /// Where the emitter was last, so the next emission runs from there.
        /// </summary>
        public void SetInitalPosition(Vector3 position)
        {
            _previousPosition = position;
            _hasPreviousPosition = true;
        }
        #endregion

        #region Simulation
        protected override void OnUpdate(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Existing particles move before spawning, so new particles start at age zero and are
            // not moved in this update.
            UpdateParticles(dt);

            Vector3 position = WorldPosition;
            // On the first update, or after Reset without SetInitalPosition, the previous position
            // is the current one, so no trail or emitter velocity appears.
            if (!_hasPreviousPosition)
            {
                _previousPosition = position;
                _hasPreviousPosition = true;
            }
            if (_emitting)
            {
                Emit(dt, position);
            }
            _previousPosition = position;

            // The base update runs actions and moves the emitter after emission, so this update's
            // particles use the position before the move; the move is picked up as trail next
            // update.
            base.OnUpdate(gameTime);

            // Removes itself only once emission has happened, has stopped and every particle has
            // expired; the parent iterates over a copy of its children, so removal mid-update is
            // allowed.
            if (_effect.DieAfterEmmision && _hasEmitted && !_emitting && _particles.Count == 0)
            {
                RemoveFromParent();
            }
        }

        private void UpdateParticles(float dt)
        {
            float life = (float)_effect.ParticleLifeTime.TotalSeconds;
            int alive = 0;
            // Compacts in place: survivors are written forward and the tail is removed in one
            // call, keeping their order.
            for (int i = 0; i < _particles.Count; i++)
            {
                Particle p = _particles[i];
                p.Age += dt;
                // A zero lifetime drops every particle on its first update.
                if (p.Age >= life)
                {
                    continue;
                }
                // The speed factor goes from 1 at birth to VelocityEnd at death: with VelocityEnd
                // 0.5, a particle at age 1 of a 2-second life moves at 0.75 of its launch
                // velocity.
                float speed = MathHelper.Lerp(1, _effect.VelocityEnd, p.Age / life);
                p.Fall += _effect.Gravity * dt;
                p.Position += (p.Velocity * speed + p.Fall) * dt;
                _particles[alive++] = p;
            }
            _particles.RemoveRange(alive, _particles.Count - alive);
        }

        private void Emit(float dt, Vector3 position)
        {
            float emitTime = dt;
            // For timed bursts only the remaining burst time counts: with 0.01 s left and dt
            // 0.016, 0.01 s of particles are emitted, the timer drops to -0.006 and emission
            // switches off.
            if (_effect.EmmissionTime > TimeSpan.Zero)
            {
                emitTime = Math.Min(dt, (float)_burstLeft.TotalSeconds);
                _burstLeft -= TimeSpan.FromSeconds(dt);
                if (_burstLeft <= TimeSpan.Zero)
                {
                    _emitting = false;
                }
            }
            _hasEmitted = true;

            // Negative emission time counts as none. With 30 per second and 0.05 s this adds 1.5,
            // so 1 particle is emitted and 0.5 carries to the next update.
            _pending += _effect.ParticlesPerSecond * Math.Max(emitTime, 0);
            int count = (int)_pending;
            _pending -= count;
            if (count == 0)
            {
                return;
            }

            Matrix rotation = WorldRotation;
            // Emitter velocity from its movement since the last update; zero when no time passed,
            // so nothing is divided by zero.
            Vector3 emitterVelocity = dt > 0 ? (position - _previousPosition) / dt : Vector3.Zero;
            for (int i = 0; i < count; i++)
            {
                float angle = NextFloat(0, MathHelper.TwoPi);
                float horizontal = NextFloat(_effect.HorizontalVelocityMin, _effect.HorizontalVelocityMax);
                float vertical = NextFloat(_effect.VerticalVelocityMin, _effect.VerticalVelocityMax);
                // A random direction in the local XY plane at the horizontal speed, plus the
                // vertical speed along local Z; it is rotated into world space below.
                Vector3 local = new Vector3((float)Math.Cos(angle) * horizontal, (float)Math.Sin(angle) * horizontal, vertical);

                Particle p = new Particle();
                // Spreads the batch along the path moved: with 2 particles, one sits halfway and
                // the other at the current position.
                p.Position = Vector3.Lerp(_previousPosition, position, (i + 1) / (float)count);
                p.Velocity = Vector3.TransformNormal(local, rotation) + emitterVelocity * _effect.EmitterVelocitySensitivity;
                p.StartSize = NextFloat(_effect.StartSizeMin, _effect.StartSizeMax);
                p.EndSize = NextFloat(_effect.EndSizeMin, _effect.EndSizeMax);
                p.Color = Color.Lerp(_effect.ColorMin, _effect.ColorMax, NextFloat(0, 1));
                _particles.Add(p);
            }
        }

        private static float NextFloat(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)Random.NextDouble());
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Draws each live particle as a sprite at its projected position, sized by its distance.
        /// </summary>
        internal void DrawParticles(SpriteBatch spriteBatch, Viewport viewport, Matrix view, Matrix projection, Vector3 cameraUp)
        {
            Texture2D texture = _effect.Texture;
            if (_particles.Count == 0 || texture == null)
            {
                return;
            }

            float life = (float)_effect.ParticleLifeTime.TotalSeconds;
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            Color tint = EntityColor;

            // One sprite batch per emitter: SourceAlpha selects alpha blending, anything else
            // additive.
            spriteBatch.Begin(_effect.SourceBlend == Blend.SourceAlpha ? SpriteBlendMode.AlphaBlend : SpriteBlendMode.Additive);
            for (int i = 0; i < _particles.Count; i++)
            {
                Particle p = _particles[i];
                Vector3 center = viewport.Project(p.Position, projection, view, Matrix.Identity);
                // A projected depth outside 0..1 lies before the near plane or beyond the far
                // plane, so the particle is skipped.
                if (center.Z < 0 || center.Z > 1)
                {
                    continue;
                }

                float lifeFraction = p.Age / life;
                float size = MathHelper.Lerp(p.StartSize, p.EndSize, lifeFraction);
                // Projects a point offset by the world size along camera up; the on-screen
                // distance becomes the sprite width, so size is the full width in world units and
                // shrinks with distance.
                Vector3 edge = viewport.Project(p.Position + cameraUp * size, projection, view, Matrix.Identity);
                float pixels = Vector2.Distance(new Vector2(center.X, center.Y), new Vector2(edge.X, edge.Y));
                float scale = texture.Width > 0 ? pixels / texture.Width : 0;

                // Multiplies each channel by the tint over 255 in integer arithmetic (200 with
                // tint 128 gives 100); alpha also fades linearly to zero over the life, so 255 at
                // a quarter of the life gives 191.
                Color color = new Color((byte)(p.Color.R * tint.R / 255),
                                        (byte)(p.Color.G * tint.G / 255),
                                        (byte)(p.Color.B * tint.B / 255),
                                        (byte)(p.Color.A * tint.A / 255 * (1 - lifeFraction)));
                spriteBatch.Draw(texture, new Vector2(center.X, center.Y), null, color, 0, origin, scale, SpriteEffects.None, center.Z);
            }
            spriteBatch.End();
        }
        #endregion
    }
}
