/*
 * Provides the shield pickup. It uses the fifth power-up model and spins at one radian per second.
 * It is offered only to players without a shield and grants one through GiveShieldPowerUp.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    using System;
    using Microsoft.Xna.Framework;

    public class ShieldPowerUp : Powerup
    {
        public override bool FullOnly
        {
            // Unlike the ammo pickup and the target billboard, this returns true.
            get { return true; }
        }

        public ShieldPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarPaintballGame.Instance._powerUpModels[4], id, lifeTime)
        {
            EnableDefaultLighting();
            EnablePerPixelLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveShieldPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            LocalRotation = LocalRotation * Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1f));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            // Refuses a player who already holds the shield power-up, so it can't stack.
            return !player.HasShieldPowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpShield; }
        }


        public override string UIMessage
        {
            get { return "Sheild Powerup"; }
        }
    }
}
