/*
 * Sets up a short burst of the Puff texture: 1500 particles per second over a 0.05-second
 * emission, which is about 75 particles at that rate. Each particle grows from size 0 to between 2
 * and 10 over a two-second life, with zero gravity, fixed velocities and DieAfterEmmision set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing.Particles;


namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class DustWaveEffect : ParticleEffect
    {
        public DustWaveEffect()
        {
            Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0f, 0f, 0f);
            EmmissionTime = TimeSpan.FromSeconds(0.05);
            ColorMin = Color.White;
            ColorMax = Color.White;
            EndSizeMax = 10f;
            EndSizeMin = 2f;
            HorizontalVelocityMax = 4f;
            HorizontalVelocityMin = 4f;
            ParticleLifeTime = TimeSpan.FromSeconds(2.0);
            ParticlesPerSecond = 1500f;
            StartSizeMin = 0f;
            StartSizeMax = 0f;
            VelocityEnd = 0f;

            VerticalVelocityMax = 1;
            VerticalVelocityMin = 1;

            EmitterVelocitySensitivity = 0f;

            DieAfterEmmision = true;
        }
    }
}
