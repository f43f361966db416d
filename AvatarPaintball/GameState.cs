/*
 * Base for per-phase game logic. Update runs a one-second countdown, and each time it expires the
 * host broadcasts the game state, so subclasses that call base.Update get periodic syncing.
 */
using System;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public abstract class GameState
    {
        static readonly TimeSpan sendStateDelay = TimeSpan.FromSeconds(1);

        protected AvatarPaintballGame Game;
        /// <summary>
        /// Starts at zero, so the very first Update already triggers a send.
        /// </summary>
        private TimeSpan lastGameStateSend = TimeSpan.Zero;
         
        public GameState(AvatarPaintballGame game)
        {
            this.Game = game;
        }

        public virtual void Update(GameTime gameTime)
        {
            this.lastGameStateSend -= gameTime.ElapsedGameTime;
            if (this.lastGameStateSend <= TimeSpan.Zero)
            {
                this.lastGameStateSend = sendStateDelay;
                if(Game._player.Gamer != null && Game._player.Gamer.IsHost)
                    Game.SendGameState();
            }
        }
    }
}
