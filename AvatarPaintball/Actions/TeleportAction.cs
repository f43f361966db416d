/*
 * Respawns a player when this state starts: it moves them to a random spawn point, refills the gun
 * to its maximum and reactivates them, then runs the base start logic.
 */
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Actions
{
    public class TeleportAction : State
    {
        protected override void OnStart(Entity entity)
        {
            var player = (PlayerEntity)entity;
            AvatarPaintballGame.Instance.TeleportToRandomSpawn(player, true,false);
            player.Gun.Ammo = player.Gun.MaxAmmo;
            player.IsActive = true;

            
            base.OnStart(entity);
        }
    }
}
