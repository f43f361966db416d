/*
 * Sets up a brief white splash: a 100 ms burst from the Puff texture whose particles shoot upward
 * at 2.5 to 5 units per second with a fixed 0.5 sideways speed, live 200 ms, and grow from 0.005
 * to between 0.5 and 1 before the effect ends.
 */
using System;
using DRANOVAN.XNA.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class SplashEffect : ParticleEffect
    {
        public SplashEffect()
        {
            this.Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Puff");
            this.Gravity = new Vector3(0, 0, 0);
            this.EmmissionTime = TimeSpan.FromMilliseconds(100);
            this.ColorMin = Color.White;
            this.ColorMax = Color.White;
            this.EndSizeMax = 1;
            this.EndSizeMin = .5f;
            this.HorizontalVelocityMax = .5f;
            this.HorizontalVelocityMin = .5f;
            this.ParticleLifeTime = TimeSpan.FromMilliseconds(200);
            // 150 per second over 100 ms emission gives about 150 × 0.1 = 15 particles per splash.
            this.ParticlesPerSecond = 150;
            // Equal minimum and maximum fix every particle's start size instead of picking from a
            // range.
            this.StartSizeMin = .005f;
            this.StartSizeMax = .005f;
            this.VelocityEnd = .75f;
            this.VerticalVelocityMax = 5.0f;
            this.VerticalVelocityMin = 2.5f;
            this.EmitterVelocitySensitivity = 0.0f;
            this.DieAfterEmmision = true;
        }
    }
}
