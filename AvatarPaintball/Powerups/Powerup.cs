/*
 * Abstract base for pickups, which players touch rather than shoot. Every constructed instance
 * joins a static list, and Create scans it for a detached instance of the requested type to reset
 * and reuse, building a new subclass only when none is free. A dying pickup that was not consumed
 * shrinks over its die timer before it is removed, while a consumed one goes at once. CreateRandom
 * draws an id and a lifetime and then picks the type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Particles;
using DRANOVAN.XNA.Audio;
using Microsoft.Xna.Framework.Audio;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Powerups
{
    public abstract class Powerup : GameItemEntity
    {
        private const float PowerUpRadius = 0.5f;
        /// <summary>
        /// Touch radius 0.5, so the squared value is 0.25.
        /// </summary>
        private const float PowerUpRadiusSq = PowerUpRadius * PowerUpRadius;

        /// <summary>
        /// A new instance starts with 0.25 s and a reused one gets 0.5 s from Reset; the shrink
        /// always divides by 0.5, so a new instance starts shrinking from half scale.
        /// </summary>
        TimeSpan _dieTime = TimeSpan.FromSeconds(0.25);

        protected Powerup(Model model, int id, TimeSpan lifeTime)
            : base(model, id, lifeTime)
        {
            _activeItems.Add(this);
        }

        public override bool Shootable
        {
            get { return false; }
        }
        public override bool Touchable
        {
            get { return true; }
        }


        public override float RadiusSquared
        {
            get { return PowerUpRadiusSq; }
        }

        public abstract string UIMessage { get; }

        public override void Reset(int id, TimeSpan lifeTime)
        {
            _dieTime = TimeSpan.FromSeconds(0.5);
            base.Reset(id, lifeTime);
        }

        protected override bool DoDie(GameTime gameTime)
        {
            if (Consumed)
            {
                return true;
            }
            _dieTime -= gameTime.ElapsedGameTime;
            if (_dieTime <= TimeSpan.Zero)
            {
                return true;
            }
            else
            {
                // Scale is the remaining time over 0.5 s: 0.3 s left gives 0.6.
                float scale = (float)_dieTime.TotalSeconds / 0.5f;

                this.LocalScale = new Vector3(scale, scale, scale);
                return false;
            }
        }
        /// <summary>
        /// Holds every powerup ever constructed; entries are never removed.
        /// </summary>
        private static List<Powerup> _activeItems = new List<Powerup>(100);
        public static Powerup Create(GameItemTypes type, int id, TimeSpan span)
        {
            for (int i = 0; i < _activeItems.Count; i++)
            {
                Powerup p = _activeItems[i];
                // Type and detached state must both match; Reset returns the instance to Setup at
                // full scale.
                if (p.ItemType == type && p.Parent == null)
                {
                    p.Reset(id, span);
                    return _activeItems[i];
                }
            }

            switch (type)
            {
                case GameItemTypes.PowerUpAccuracy:
                    return new AccuracyPowerUp(id, span);
                case GameItemTypes.PowerUpAmmo:
                    return new PaintBallPowerUp(id, span);
                case GameItemTypes.PowerUpShield:
                    return new ShieldPowerUp(id, span);
                case GameItemTypes.PowerUpSpeed:
                    return new SpeedPowerUp(id, span);
                case GameItemTypes.PowerUpStealth:
                    return new StealthPowerUp(id, span);
                case GameItemTypes.PowerUpTeleport:
                    return new TeleportPowerUp(id, span);
                default:
                    throw new ApplicationException("Bad Type");
            }
        }

        public static Powerup CreateRandom(Random rand)
        {

            int id = GetItemID();
            // Lifetime is 12 s plus up to 20 s, so from 12 s to just under 32 s.
            TimeSpan timeSpan = TimeSpan.FromSeconds(12 + (rand.NextDouble() * 20));

            // Ammo comes up about half the time; otherwise Next(5) picks one of the five other
            // types with equal odds, about 10% each.
            double dPercent = rand.NextDouble();
            if (dPercent > 0.5)
            {
                return Create(GameItemTypes.PowerUpAmmo, id, timeSpan);
            }
            int r = rand.Next(5);
            switch (r)
            {
                case 0:
                    return Create(GameItemTypes.PowerUpSpeed, id, timeSpan);
                case 1:
                    return Create(GameItemTypes.PowerUpAccuracy, id, timeSpan);
                case 2:
                    return Create(GameItemTypes.PowerUpTeleport, id, timeSpan);
                case 3:
                    return Create(GameItemTypes.PowerUpShield, id, timeSpan);
                case 4:
                    return Create(GameItemTypes.PowerUpStealth, id, timeSpan);
            }

            throw new ApplicationException();
        }
    }
}
