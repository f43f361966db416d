/*
 * Provides the ammo pickup. It spins in place, is offered only to players short of ammo, and on
 * pickup refills the gun to its maximum and plays a sound at the item's emitter.
 */
using Microsoft.Xna.Framework;
using System;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Audio;


namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    public class PaintBallPowerUp : Powerup
    {
        /// <summary>
        /// Uses the first entry of the game's power-up model list; the constructor turns on default
        /// and per-pixel lighting.
        /// </summary>
        public PaintBallPowerUp(int id, TimeSpan lifeTime) : base(AvatarPaintballGame.Instance._powerUpModels[0], id, lifeTime)
        {
            EnableDefaultLighting();
            EnablePerPixelLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            SoundManager.Instance.PlayInstance("Cock", AvatarPaintballGame.Instance.Listener, Emitter);
            // Sets ammo to the maximum rather than adding, so a player at 3 of 10 goes straight to
            // 10.
            player.Gun.Ammo = player.Gun.MaxAmmo;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Turns one radian per second about the down axis, post-multiplied onto the current
            // rotation.
            LocalRotation = LocalRotation * Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1f));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            // A player already at full ammo can't take it, so the pickup stays for someone else.
            return player.Gun.Ammo < player.Gun.MaxAmmo;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpAmmo; }
        }

        public override bool FullOnly
        {
            get { return false; }
        }

        public override string UIMessage
        {
            get { return "Ammo Refilled"; }
        }
    }
}
