/*
 * Sets up a short smoke puff. The constructor loads the Smoke texture through the game's shared
 * content manager and fills in the inherited ParticleEffect settings: colours between blue and
 * magenta, no gravity and two-second particles.
 */
using System;
using DRANOVAN.XNA.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class BlueSmokePuffEffect : ParticleEffect
    {
        public BlueSmokePuffEffect()
        {
            Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Smoke");
            ColorMax = Color.Blue;
            ColorMin = Color.Magenta;
            EmitterVelocitySensitivity = 0f;
            // At 400 particles per second, a 0.1 s emission window comes to about 40 particles per
            // puff, if the rate runs for the whole window.
            EmmissionTime = TimeSpan.FromSeconds(0.1f);
            EndSizeMax = 8f;
            EndSizeMin = 3f;
            Gravity = new Vector3(0, 0, 0);
            HorizontalVelocityMax = 1f;
            HorizontalVelocityMin = 0f;
            ParticleLifeTime = TimeSpan.FromSeconds(2);
            ParticlesPerSecond = 400f;
            StartSizeMin = .1f;
            StartSizeMax = .5f;
            VelocityEnd = .25f;
            VerticalVelocityMax = 2f;
            VerticalVelocityMin = 0.25f;
            DieAfterEmmision = true;

        }
    }
}
