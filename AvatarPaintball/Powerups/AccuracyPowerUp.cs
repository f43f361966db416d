/*
 * A spinning pickup that grants the accuracy power-up. It uses the third loaded power-up model,
 * counts as full-game only, can be taken only by a player who lacks the power-up, and reports its
 * type and on-screen text to the code handling pickups.
 */
using System;
using DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages;
using Microsoft.Xna.Framework.Net;

using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    public class AccuracyPowerUp : Powerup
    {

        /// <summary>
        /// In trial mode Environment shows a buy prompt instead of consuming this item.
        /// </summary>
        public override bool FullOnly
        {
            get { return true; }
        }

        public AccuracyPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarPaintballGame.Instance._powerUpModels[2], id, lifeTime)
        {
            this.EnableDefaultLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveAccuracyPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Turns 1 radian per second about the downward axis; at 60 frames per second each
            // frame adds about 0.0167 rad, a full turn taking about 6.3 seconds.
            this.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            // Environment checks this before the touch test, so a player already holding the
            // power-up cannot pick up another.
            return !player.HasAccuracyPowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpAccuracy; }
        }

        public override string UIMessage
        {
            get { return "Locator Powerup"; }
        }
    }
}
