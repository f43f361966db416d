/*
 * A pickup that sends whoever takes it to a random spawn point; it is always eligible and is drawn
 * with powerup model 3 using alpha testing. Each frame it is held at height 1, and its rotation is
 * rebuilt from two angles: a turn of 1 radian per second about the downward axis and a tumble of 4
 * radians per second about X.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    public class TeleportPowerUp : Powerup
    {
        public TeleportPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarPaintballGame.Instance._powerUpModels[3], id, lifeTime)
        {
        }

        Angle rotZ = new Angle();
        Angle rotY = new Angle();

        public override void ApplyEffect(PlayerEntity player)
        {
            // Only a local player is moved here.
            if (player.IsLocal)
            {
                AvatarPaintballGame.Instance.TeleportToRandomSpawn(player, true, false);
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            rotZ -= Angle.FromRadians((float)(gameTime.ElapsedGameTime.TotalSeconds * 4f));
            rotZ.Normalize();

            rotY += Angle.FromRadians((float)(gameTime.ElapsedGameTime.TotalSeconds * 1f));
            rotY.Normalize();

            this.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Down, (float)rotY.Radians) * Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(rotZ.Radians));

            Vector3 pos = LocalPosition;
            // Height is forced to 1 every frame, whatever position the item was given.
            pos.Y = 1;
            LocalPosition = pos;
            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            // Pixels with alpha above 128 are drawn and the rest discarded; culling is off so both
            // faces of the model show.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaFunction = CompareFunction.Greater;
            device.RenderState.ReferenceAlpha = 128;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaTestEnable = true;
            device.RenderState.CullMode = CullMode.None;


            base.Draw(device, gameTime, view, projection);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return true;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpTeleport; }
        }

        public override string UIMessage
        {
            get { return "Teleported"; }
        }


        public override bool FullOnly
        {
            get { return true; }
        }
    }

}
