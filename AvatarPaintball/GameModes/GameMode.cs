/*
 * Abstract base for game modes that tracks elapsed match time against a configurable length, ten
 * minutes by default, and plays a heartbeat sound near the end of timed matches. Update must be
 * called every frame to advance the clock. Subclasses supply GameComplete and IsTimed and may
 * extend scoring, reset and end-of-game behaviour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Audio;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.GameModes
{
    public abstract class GameMode
    {
        public const int PointsPerKill = 10;

        private TimeSpan _gameLength = TimeSpan.FromMinutes(10);
        private TimeSpan _timeElasped = TimeSpan.Zero;

        public TimeSpan GameLength
        {
            get
            {
                return _gameLength;
            }
            set
            {
                _gameLength = value;
            }
        }

        public TimeSpan TimeRemaining
        {
            get
            {
                return _gameLength - _timeElasped;
            }
            set
            {
                // TimeRemaining is stored as elapsed time. E.g. a 10-minute length and a value of
                // 3 minutes set elapsed to 7 minutes. Remaining time goes negative once elapsed
                // passes the length.
                _timeElasped = _gameLength - value;
            }
        }

        public TimeSpan TimeElasped
        {
            get
            {
                return _timeElasped;
            }
            set
            {
                _timeElasped = value;
            }
        }

        public virtual void Reset()
        {
            _timeElasped = TimeSpan.Zero;
        }

        public virtual void EndGame()
        {

        }

        public abstract bool GameComplete { get; }       
        public abstract bool IsTimed { get; }

        public virtual void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            GameConsole.WriteLine(shooter.PlayerName + " Hit " + playHit.PlayerName);
        }
          

        public virtual void Update(GameTime gameTime)
        {
            // The instance is checked before starting another, so within the final 18.5 seconds a
            // new heartbeat starts only after the previous one has stopped, not on every frame.
            if (IsTimed && TimeRemaining < TimeSpan.FromSeconds(18.5f))
            {
                if (AvatarPaintballGame.Instance._heartBeat == null
                    || !AvatarPaintballGame.Instance._heartBeat.IsPlaying)
                {
                    AvatarPaintballGame.Instance._heartBeat = SoundManager.Instance.PlayInstance("Heartbeat");
                }
            }

            _timeElasped += gameTime.ElapsedGameTime;
        }
    }
}
