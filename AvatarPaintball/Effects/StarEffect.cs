/*
 * Configures a continuous shower of white stars. The constructor loads the Star texture and sets
 * the inherited ParticleEffect fields for 100 particles per second, three-second lifetimes and
 * upward launch against downward gravity, with DieAfterEmmision false.
 */
using System;
using DRANOVAN.XNA.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class StarEffect : ParticleEffect
    {
        public StarEffect()
        {
            Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Star");
            Gravity = new Vector3(0, -10, 0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;
            StartSizeMin = .01f;
            StartSizeMax = .5f;
            EndSizeMax = .1f;
            EndSizeMin = .5f;
            HorizontalVelocityMax = 1.5f;
            HorizontalVelocityMin = 0;
            ParticleLifeTime = TimeSpan.FromSeconds(3);
            ParticlesPerSecond = 100;
            VelocityEnd = .75f;
            VerticalVelocityMax = 7;
            VerticalVelocityMin = 3;
            EmitterVelocitySensitivity = 0;
            // This is the only effect in this folder that sets SourceBlend, here to source alpha.
            SourceBlend = Blend.SourceAlpha;
            DieAfterEmmision = false;
        }
    }
}
