/*
 * Drives the in-round phase of the game. Each update advances the current game mode, and when the
 * mode reports completion, only the host ends the round and broadcasts the new state.
 */
using DRANOVAN.XNA;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class PlayingState : GameState
    {
        public PlayingState(AvatarPaintballGame game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Game._gameMode.Update(gameTime);
            
            if (Game._gameMode.GameComplete)
            {
                if (Game._player.Gamer != null && Game._player.Gamer.IsHost)
                {
                    // Ending the round first changes the current state before SendGameState runs.
                    Game.EndRound();
                    Game.SendGameState();
                }
            }

            base.Update(gameTime);
        }
               
    }
}
