/*
 * Configures a short puff burst: Puff texture, no gravity, and particles that live 100 ms, start
 * at size 0.005 and grow to 0.25 to 0.5 while moving up at 2.5 to 5 and sideways at 0.5.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing.Particles;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class ShootEffect : ParticleEffect
    {
        public ShootEffect()
        {
            this.Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Puff");
            this.Gravity = new Vector3(0f, 0f, 0);
            this.EmmissionTime = TimeSpan.FromMilliseconds(100);
            this.EndSizeMax = 0.5f;
            this.EndSizeMin = 0.25f;
            this.HorizontalVelocityMax = 0.5f;
            this.HorizontalVelocityMin = 0.5f;
            this.ParticleLifeTime = TimeSpan.FromMilliseconds(100);
            // At 150 per second over the 100 ms emission time, one burst is about 15 particles.
            this.ParticlesPerSecond = 150;
            this.StartSizeMin = 0.005f;
            this.StartSizeMax = 0.005f;
            this.VelocityEnd = 0.75f;
            this.VerticalVelocityMax = 5f;
            this.VerticalVelocityMin = 2.5f;
            this.EmitterVelocitySensitivity = 0.0f;
            this.DieAfterEmmision = false;
        }
    }
}
