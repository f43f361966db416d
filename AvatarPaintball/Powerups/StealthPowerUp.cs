/*
 * A full-version-only pickup that uses the sixth of the game's power-up models. It spins each
 * frame and is eligible only for players without stealth. On pickup it plays the stealth effect on
 * the player and then grants the stealth power-up.
 */
using System;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    public class StealthPowerUp : Powerup
    {
        #region Public Properties
        public override bool FullOnly
        {
            get { return true; }
        }
        #endregion

        #region Constructor
        public StealthPowerUp(int id, TimeSpan lifeTime) : base(AvatarPaintballGame.Instance._powerUpModels[5], id, lifeTime)
        {
            EnableDefaultLighting();
            EnablePerPixelLighting();
        }
        #endregion

        #region Public Funcitons
        public override void ApplyEffect(PlayerEntity player)
        {
            player.PlayStealthEffect(AvatarPaintballGame.Instance._environment);
            player.GiveStealthPowerUp();
        }
        #endregion

        #region Protected Function
        protected override void OnUpdate(GameTime gameTime)
        {
            // Turns at one radian per second of elapsed game time, so a full turn takes about 6.3
            // s at any frame rate; at 60 fps each frame adds about 0.017 rad.
            LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            base.OnUpdate(gameTime);
        }
        #endregion

        public override bool Eligible(PlayerEntity player)
        {
            // A player who already holds stealth cannot collect another.
            return !player.HasStealthPowerUp;
        }
        #region Properties

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpStealth; }
        }

        public override string UIMessage
        {
            get
            {
                return "Stealth Mode";
            }
        }

        #endregion
    }
}
