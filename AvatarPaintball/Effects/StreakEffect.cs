/*
 * Sets up a particle effect for a thin trail. It has no gravity and no velocity, so particles stay
 * where they are emitted. Each particle starts at size 0.05 and shrinks to zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Particles;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class StreakEffect : ParticleEffect
    {

        public StreakEffect() : base()
        {
            this.Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0f, 0f, 0f);
            EmmissionTime = new TimeSpan(0, 0, 0, 0, 0);
            ColorMin = Microsoft.Xna.Framework.Graphics.Color.White;
            ColorMax = Microsoft.Xna.Framework.Graphics.Color.White;
            EndSizeMax = 0;
            EndSizeMin = 0;
            HorizontalVelocityMax = 0F;
            HorizontalVelocityMin = 0F;

            
            // At 800 particles per second and 0.25 s per particle, about 200 particles are alive
            // at a steady rate.
            ParticleLifeTime = TimeSpan.FromSeconds(0.25);
            ParticlesPerSecond = 800;
            StartSizeMin = .05f;
            StartSizeMax = .05f;
            VelocityEnd = 0.75f;
            VerticalVelocityMax = 0F;
            VerticalVelocityMin = 0F;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = false;
        }



    }
}
