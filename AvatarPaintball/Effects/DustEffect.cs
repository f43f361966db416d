/*
 * Configures a slow white dust effect. The constructor loads the Puff texture and sets the
 * inherited ParticleEffect fields to 10 particles per second, one-second lifetimes and a gentle
 * upward drift with no gravity.
 */
using System;
using DRANOVAN.XNA.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class DustEffect : ParticleEffect
    {
        public DustEffect()
        {
            Texture = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0,0,0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;
            EndSizeMax = 1f;
            EndSizeMin = .5f;
            HorizontalVelocityMax = .25f;
            HorizontalVelocityMin = 0;
            ParticleLifeTime = TimeSpan.FromSeconds(1);
            ParticlesPerSecond = 10;
            StartSizeMin = .1f;
            StartSizeMax = .3f;
            VelocityEnd = .5f;
            VerticalVelocityMax = 1;
            VerticalVelocityMin = .8f;
            EmitterVelocitySensitivity = 0f;
            // Set to false here, while the burst effects in this folder set it to true.
            DieAfterEmmision = false;
        }
    }
}
