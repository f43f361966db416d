/*
 * Sets up a particle effect for a short smoke puff: a 0.1 second burst of grey-to-white smoke
 * particles that rise slowly with no gravity, grow from tiny specks to several units wide over a
 * two second life, and end the effect once emission stops.
 */
using System;
using DRANOVAN.XNA.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class SmokePuffEffect : ParticleEffect
    {
        public SmokePuffEffect()
        {
            // The texture is loaded through the game singleton, so the game and its content
            // manager must exist before this effect is constructed.
            this.Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Smoke");
            this.ColorMax = Color.White;
            this.ColorMin = Color.Gray;
            this.EmitterVelocitySensitivity = 0.0f;
            this.EmmissionTime = TimeSpan.FromSeconds(.1f);
            this.EndSizeMax = 8.0f;
            this.EndSizeMin = 3.0f;
            this.Gravity = new Vector3(0, 0, 0);
            this.HorizontalVelocityMax = 1.0f;
            this.HorizontalVelocityMin = 0.0f;
            this.ParticleLifeTime = TimeSpan.FromSeconds(2.0f);
            // At 400 per second over a 0.1 second emission, one puff gives about 400 × 0.1 = 40
            // particles.
            this.ParticlesPerSecond = 400.0f;
            this.StartSizeMin = .1f;
            this.StartSizeMax = .5f;
            this.VelocityEnd = .25f;
            this.VerticalVelocityMax = 2.0f;
            this.VerticalVelocityMin = .25f;
            this.DieAfterEmmision = true;
        }
    }
}
