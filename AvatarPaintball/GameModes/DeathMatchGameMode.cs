/*
 * Scores a timed deathmatch. Each hit counts a kill and awards points before the base scoring
 * runs. The round ends once the elapsed time passes GameLength.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall.GameModes
{
    using DRANOVAN.XNA.Net;
    using Microsoft.Xna.Framework;

    public class DeathMatchGameMode : GameMode
    {
        public override void EndGame()
        {
            base.EndGame();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            shooter.Stats.Kills++;
            // Kills with the basic gun earn a fixed 20 points; every other gun type earns
            // PointsPerKill.
            if (shooter.Gun.GunType == Gun.GunTypes.Basic)
                shooter.AddPoints(20);
            else
                shooter.AddPoints(PointsPerKill);

            base.ScoreHit(shooter, playHit);
        }

        public override bool GameComplete
        {
            // Strictly greater, so the game is still running at the exact moment the length is
            // reached.
            get { return this.TimeElasped > GameLength; }
        }

        public override bool IsTimed
        {
            get { return true; }
        }
    }
}
