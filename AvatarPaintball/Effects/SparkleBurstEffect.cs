/*
 * Sets up a quick sparkle burst in colours from yellow to white. The constructor loads the Sparkle
 * texture and configures the inherited ParticleEffect for a 100 ms emission at 500 particles per
 * second, with fast upward launch and half-second lifetimes.
 */
using System;
using DRANOVAN.XNA.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class SparkleBurstEffect : ParticleEffect
    {
        public SparkleBurstEffect()
        {
            Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Sparkle");
            ColorMax = Color.White;
            ColorMin = Color.Yellow;
            DieAfterEmmision = true;
            EmmissionTime = TimeSpan.FromMilliseconds(100);
            EndSizeMax = 1f;
            EndSizeMin = .5f;
            // A downward gravity of 10 pulls against launch speeds of 10 to 20 for the 0.5 s each
            // particle lives.
            Gravity = new Vector3(0, -10, 0);
            HorizontalVelocityMax = 4;
            HorizontalVelocityMin = 1;
            ParticleLifeTime = TimeSpan.FromMilliseconds(500);
            ParticlesPerSecond = 500;
            StartSizeMin = .01f;
            StartSizeMax = 0.5f;
            VelocityEnd = .75f;
            VerticalVelocityMax = 20;
            VerticalVelocityMin = 10;
            EmitterVelocitySensitivity = 0;
            DieAfterEmmision = true;
        }
    }
}
