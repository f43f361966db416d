/*
 * A game mode that never reports itself complete and is not timed; hits score nothing, and Reset
 * and Update just call the base GameMode.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall.GameModes
{
    public class SurvivorGameMode : GameMode
    {
        public override void Reset()
        {
            base.Reset();               
        }

        public override void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            
        }

        public override bool GameComplete
        {
            get { return false; }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override bool IsTimed
        {
            get { return false; }
        }
    }
}
