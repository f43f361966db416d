/*
 * A pickup that grants the speed powerup to a player who lacks it, drawn with powerup model 1 and
 * spinning slowly about the vertical axis.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    public class SpeedPowerUp : Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }

        public SpeedPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarPaintballGame.Instance._powerUpModels[1], id, lifeTime)
        {
            this.EnableDefaultLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveSpeedPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Rotation accumulates each frame at 1 radian per second about the downward axis, so a
            // full turn takes about 6.3 s.
            this.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasSpeedPowerUp;
        }
        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpSpeed; }
        }

        public override string UIMessage
        {
            get { return "Hyper-Speed"; }
        }
    }
}
