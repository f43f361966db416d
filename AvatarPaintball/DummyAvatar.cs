/*
 * Provides pop-up target billboards that players shoot for points, drawn from a shared pool so
 * ended targets are reused. The static constructor loads eight billboard models once, and each new
 * target picks one at random and a random facing. A target flips up over half a second in DoSetup,
 * holds that facing in OnUpdate, then flips back down in DoDie unless it was consumed. Both flips
 * share the _setupTime counter: setup counts it up to 0.5 s and dying counts it back down to zero.
 * Create reuses any pooled target whose Parent is null before it builds a new one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Audio;
using Microsoft.Xna.Framework.Content;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class DummyAvatar : GameItemEntity
    {
        /// <summary>
        /// Random yaw about the down axis, set once per instance; pooled reuse keeps it.
        /// </summary>
        private Quaternion _rotation;
        /// <summary>
        /// Zeroes both flip timers before the base reset so a reused target starts its pop-up flip
        /// from the fully tilted pose.
        /// </summary>
        public override void Reset(int id, TimeSpan lifeTime)
        {
            _setupTime = TimeSpan.Zero;
            _dieTime = TimeSpan.Zero;
            base.Reset(id, lifeTime);
        }

        static readonly TimeSpan _totalFlipTime = TimeSpan.FromSeconds(0.5);
        
        /// <summary>
        /// Every constructed target is added here and stays, so the list is the pool Create
        /// searches.
        /// </summary>
        static List<DummyAvatar> _activeItems = new List<DummyAvatar>(100);
        static List<Model> _models = new List<Model>();

        /// <summary>
        /// Runs before the first use of the class, so AvatarPaintballGame.Instance and its Content
        /// must already exist.
        /// </summary>
        static DummyAvatar()
        {
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard1"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard2"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard3"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard4"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard5"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard6"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard7"));
            _models.Add(AvatarPaintballGame.Instance.Content.Load<Model>("Billboard8"));
        }


        
        /// <summary>
        /// Scans the pool in order and reuses the first target with no Parent; only when none is
        /// free does it allocate.
        /// </summary>
        public static DummyAvatar Create(Random rand, int id, TimeSpan span)
        {
            for (int i = 0; i < _activeItems.Count; i++)
            {
                if (_activeItems[i].Parent == null)
                {
                    _activeItems[i].Reset(id, span);
                    return _activeItems[i];
                }
            }

            return new DummyAvatar(rand, id, span);

        }

        public static DummyAvatar Create(Random rand)
        {
            int id = GameItemEntity.GetItemID();
            // NextDouble is in [0, 1), so the lifetime falls in [5, 10) seconds, e.g. 0.4 gives 7
            // s.
            TimeSpan span = TimeSpan.FromSeconds(5 + (rand.NextDouble() * 5f));
            return Create(rand, id, span);
        }


        TimeSpan _setupTime = TimeSpan.Zero;
        TimeSpan _dieTime = TimeSpan.Zero;

        /// <summary>
        /// The model index comes from rand.Next(8), so any of the eight billboards can appear.
        /// </summary>
        DummyAvatar(Random rand, int id, TimeSpan lifeTime) : base(_models[rand.Next(_models.Count)], id, lifeTime)
        {
            _activeItems.Add(this);
            _rotation = Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(rand.NextDouble() * Math.PI * 2d)); 
        }
        
        public override bool Shootable
        {
            get { return true; }
        }

        public override bool Touchable
        {
            get { return false; }
        }

        public override float RadiusSquared
        {
            get
            {
                // A squared radius of 0.25 means a hit radius of 0.5.
                return 0.25f;
            }
        }

        public override void OnCreated()
        {
            SoundManager.Instance.PlayInstance("TargetPopup", AvatarPaintballGame.Instance.Listener, Emitter);
            base.OnCreated();
        }

        /// <summary>
        /// Returns true once the flip has run its full 0.5 s.
        /// </summary>
        protected override bool DoSetup(GameTime gameTime)
        {
            bool complete = false;
            _setupTime += gameTime.ElapsedGameTime;
            if (_setupTime > _totalFlipTime)
            {
                // Clamping keeps amount from going below zero when a frame overshoots the end.
                _setupTime = _totalFlipTime;
                complete = true;
            }
            // amount falls from 1 to 0. After 0.25 s it is 0.5, giving a tilt of -45° about X; at
            // 0.5 s the tilt is gone and only the yaw remains.
            float amount = 1f - (float)(_setupTime.TotalSeconds / _totalFlipTime.TotalSeconds);
            LocalRotation = _rotation * Quaternion.CreateFromAxisAngle(Vector3.UnitX, amount * (-MathHelper.PiOver2));
            return complete;
        }

        protected override bool DoDie(GameTime gameTime)
        {
            // A consumed target finishes dying at once, with no flip down.
            if (Consumed)
            {

                return true;
            }
            bool complete = false;
            // Counts the setup time back down, so the flip plays in reverse from wherever setup
            // stopped.
            _setupTime -= gameTime.ElapsedGameTime;
            if (_setupTime < TimeSpan.Zero)
            {
                _setupTime = TimeSpan.Zero;
                complete = true;
            }
            float amount = 1f - (float)(_setupTime.TotalSeconds / _totalFlipTime.TotalSeconds);
            LocalRotation = _rotation * Quaternion.CreateFromAxisAngle(Vector3.UnitX, amount * (-MathHelper.PiOver2));

            return complete;
        }

        public override bool FullOnly
        {
            get { return false; }
        }

        public override bool Eligible(PlayerEntity player)
        {
            return true;
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.Stats.TargetsDown++;
            player.AddPoints(1);
        }

        protected override void OnConsume()
        {
            SoundManager.Instance.PlayInstance("Cash");
            base.OnConsume();
        }

        /// <summary>
        /// Resets the rotation to the bare yaw each frame, dropping any tilt left by the setup
        /// flip.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            LocalRotation = _rotation;
            base.OnUpdate(gameTime);
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.DummyAvatar; }
        }
    }
}
