/*
 * Base class for world items such as powerups and dummy avatars, moving each through a Setup,
 * Active, Die lifecycle from OnUpdate. Subclasses supply DoSetup, DoActive and DoDie, and report
 * their type, touch rules and eligibility through the abstract members. While the item is active,
 * a positive LifeTime counts down, and when it runs out the host sends an ItemConsumedMessage with
 * consumed set to false. Die switches to the Die state once, and the item detaches itself when
 * DoDie reports it has finished, which frees pooled instances for reuse. An AudioEmitter follows
 * the item's position every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Avatars;
using DRANOVAN.XNA.Collections;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Particles;
using DRANOVAN.XNA.Audio;
using DRANOVAN.XNA.Games.AvatarPaintBall.Powerups;
using Microsoft.Xna.Framework.Media;
using System.Timers;
using DRANOVAN.XNA.Drawing.Drawing2D;
using Microsoft.Xna.Framework.Net;
using static System.Math;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public abstract class GameItemEntity : ModelEntity
    {
        /// <summary>
        /// Shared by all item types; it starts at 1 and GetItemID returns the current value before
        /// advancing it, so ids run 1, 2, 3.
        /// </summary>
        private static int nextItemID = 1;

        public int ID;
        public enum States
        {
            Setup,
            Active,
            Die
        }
        public States State;
        public TimeSpan LifeTime;
        public bool Consumed;

        public abstract bool Shootable { get; }
        public abstract bool Touchable { get; }
        public abstract bool FullOnly { get; }
        public abstract float RadiusSquared { get; }
        public abstract GameItemTypes ItemType { get; }

        public abstract bool Eligible(PlayerEntity player);

        public abstract void ApplyEffect(PlayerEntity player);

        public bool IsActive
        {
            get { return State == States.Active; }
        }

        protected static int GetItemID()
        {
            return nextItemID++;
        }

        public AudioEmitter Emitter = new AudioEmitter();
        public GameItemEntity(Model model, int id, TimeSpan lifeTime)
            : base(model)
        {
            LifeTime = lifeTime;
            ID = id;
            Collidee = true;
        }
        /// <summary>
        /// Prepares a pooled instance for reuse: scale is restored because Powerup.DoDie shrinks
        /// it, and the state returns to Setup so the next update runs DoSetup again.
        /// </summary>
        public virtual void Reset(int id, TimeSpan lifeTime)
        {
            this.LocalScale = Vector3.One;
            ID = id;
            LifeTime = lifeTime;
            State = States.Setup;
            Consumed = false;
        }

        protected virtual bool DoSetup(GameTime gameTime)
        {
            return true;
        }

        protected virtual void DoActive(GameTime gameTime)
        {

        }
        protected virtual bool DoDie(GameTime gameTime)
        {
            return true;
        }

        protected virtual void OnConsume()
        {

        }

        /// <summary>
        /// Only the first call has an effect; OnConsume runs only for consumed deaths, before
        /// Consumed is set.
        /// </summary>
        public void Die(bool consumed)
        {
            if (State != States.Die)
            {
                if (consumed)
                {
                    OnConsume();
                }
                Consumed = consumed;
                State = States.Die;
            }
        }

       

        void UpdateAudio()
        {
            this.Emitter.Position = this.WorldPosition;
            this.Emitter.Forward = Vector3.Transform(new Vector3(0, 0, -1), LocalToWorld);
            this.Emitter.Up = Vector3.Up;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            UpdateAudio();
            switch (State)
            {
                case States.Setup:
                    if (DoSetup(gameTime))
                    {
                        State = States.Active;

                    }
                    break;
                case States.Active:
                    // A LifeTime of zero or less means no countdown. Clamping to zero ends the
                    // countdown, so the expiry message goes out at most once.
                    if (LifeTime > TimeSpan.Zero)
                    {
                        LifeTime -= gameTime.ElapsedGameTime;
                        if (LifeTime < TimeSpan.Zero)
                        {
                            LifeTime = TimeSpan.Zero;
                            // The item is not killed here; it keeps running DoActive until Die is
                            // called.
                            if (AvatarPaintballGame.Instance.CurrentNetworkSession.IsHost)
                            {
                                Network.Messages.ItemConsumedMessage.Send((LocalNetworkGamer)AvatarPaintballGame.Instance._player.Gamer, this, false);
                            }
                        }
                    }
                    DoActive(gameTime);

                    break;
                case States.Die:
                    if (DoDie(gameTime))
                    {
                        // Detaching is what lets Powerup.Create treat the instance as free.
                        RemoveFromParent();
                    }
                    break;
            }
            base.OnUpdate(gameTime);
        }

        public virtual void OnCreated()
        {

        }
    }
}
