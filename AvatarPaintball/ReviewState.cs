/*
 * Post-round phase that counts down twenty seconds and then, on the host, starts the next round
 * and broadcasts the new state. It also inherits the base class's once-per-second state sync.
 */
using System;
using Microsoft.Xna.Framework;
using DRANOVAN.XNA.Drawing;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class ReviewState : GameState
    {        
        public TimeSpan reviewTime = TimeSpan.FromSeconds(20);

        public ReviewState(AvatarPaintballGame game) : base(game)
        {

        }

        public override void Update(GameTime gameTime)
        {
            this.reviewTime -= gameTime.ElapsedGameTime;
            if (this.reviewTime <= TimeSpan.Zero && Game._player.Gamer != null && Game._player.Gamer.IsHost)
            {
                Game.StartRound();
                Game.SendGameState();
            }

            base.Update(gameTime);
        }
    }
}
