using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games;

namespace DRANOVAN.XNA.Drawing.Particles
{
    /// <summary>
    /// Settings shared by every emitter made from it. "Vertical" is the emitter's local +Z,
    /// "horizontal" its local XY plane.
    /// </summary>
    public class ParticleEffect
    {
        public ParticleEffect()
        {
            // By default particles are white and drawn additively, since SourceBlend is not
            // SourceAlpha.
            ColorMin = Color.White;
            ColorMax = Color.White;
            SourceBlend = Blend.One;
        }

        #region Settings
        public Texture2D Texture { get; set; }

        /// <summary>
        /// World-space acceleration of every particle.
        /// </summary>
        public Vector3 Gravity { get; set; }

        /// <summary>
        /// Length of a burst; zero emits for as long as the emitter is on.
        /// </summary>
        public TimeSpan EmmissionTime { get; set; }

        public TimeSpan ParticleLifeTime { get; set; }

        public float ParticlesPerSecond { get; set; }

        public Color ColorMin { get; set; }

        public Color ColorMax { get; set; }

        public float StartSizeMin { get; set; }

        public float StartSizeMax { get; set; }

        public float EndSizeMin { get; set; }

        public float EndSizeMax { get; set; }

        public float HorizontalVelocityMin { get; set; }

        public float HorizontalVelocityMax { get; set; }

        public float VerticalVelocityMin { get; set; }

        public float VerticalVelocityMax { get; set; }

        /// <summary>
        /// Speed multiplier a particle reaches at the end of its life.
        /// </summary>
        public float VelocityEnd { get; set; }

        /// <summary>
        /// How much of the emitter's own velocity a new particle takes on.
        /// </summary>
        public float EmitterVelocitySensitivity { get; set; }

        /// <summary>
        /// Blend.SourceAlpha draws the particles alpha blended, anything else additively.
        /// </summary>
        public Blend SourceBlend { get; set; }

        /// <summary>
        /// The emitter removes itself from its parent once its burst is over and its particles are gone.
        /// </summary>
        public bool DieAfterEmmision { get; set; }
        #endregion

        /// <summary>
        /// Returns a new emitter on every call, built from this effect.
        /// </summary>
        public ParticleEmitter CreateEmitter(DRANOVANGame game)
        {
            return new ParticleEmitter(this);
        }
    }
}
