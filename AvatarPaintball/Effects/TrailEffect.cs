/*
 * Configures the paint ball trail: MotionBall particles of fixed size 0.1 that live 100 ms,
 * emitted at 150 per second with source-alpha blending.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing.Particles;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class TrailEffect : ParticleEffect
    {
        public TrailEffect()
        {
            this.Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("MotionBall");
            this.Gravity = new Vector3(0f, 0f, 0f);
            this.EmmissionTime = TimeSpan.Zero;
            // Equal colour bounds give every particle the same white colour, with no random
            // spread.
            this.ColorMin = Color.White;
            this.ColorMax = Color.White;
            this.StartSizeMin = 0.1f;
            this.StartSizeMax = 0.1f;
            this.EndSizeMax = 0.1f;
            this.EndSizeMin = 0.1f;
            // With every velocity zero, each particle stays where it was emitted, so the trail
            // shows roughly the last 100 ms of the emitter's path.
            this.HorizontalVelocityMax = 0f;
            this.HorizontalVelocityMin = 0f;
            this.ParticleLifeTime = TimeSpan.FromMilliseconds(100);
            this.ParticlesPerSecond = 150;
            this.VelocityEnd = 0f;
            this.VerticalVelocityMax = 0f;
            this.VerticalVelocityMin = 0f;
            this.EmitterVelocitySensitivity = 0f;
            this.SourceBlend = Blend.SourceAlpha;
            this.DieAfterEmmision = false;
        }
    }
}
