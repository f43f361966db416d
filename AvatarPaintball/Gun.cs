/*
 * Models a player's paint gun. SetupGun sets its stats and model, and PullTrigger spends ammo and
 * sends a shoot message that carries a random seed instead of spawning paintballs.
 * ProcessShootMessage reseeds _rand with that seed before drawing spread, so the seed and shot
 * count in the message decide where the paintballs go. OnUpdate counts down the cooldown and, in
 * Auto mode, fires again while TriggerState stays true.
 */
using System;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using DRANOVAN.XNA.Drawing.Particles;
using DRANOVAN.XNA.Audio;
using DRANOVAN.XNA.Games.AvatarPaintBall.Effects;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class Gun:ModelEntity
    {
        public enum FireModes { Semi, Auto }
       
        public enum GunTypes {Basic, Improved, Shotgun, Auto }

        static ShootEffect _shootEffect = new ShootEffect();

        public bool FullModeOnly = false;

        public FireModes FireMode = FireModes.Semi; 

        protected static Random _random;

        public ParticleEmitter shootEmitter;

        public PlayerEntity Owner;

        public Gun.GunTypes GunType;

        public int PointMin { get { return GetPointsRequired(GunType); } }

        /// <summary>
        /// Basic and Improved need 0 points, Shotgun needs 5000, Auto needs 20000, and any other
        /// value needs 0.
        /// </summary>
        public static int GetPointsRequired(Gun.GunTypes gunType)
        {
            switch (gunType)
            {
                case GunTypes.Basic:
                    return 0;
                case GunTypes.Improved:
                    return 0;
                case GunTypes.Shotgun:
                    return 5000;
                case GunTypes.Auto:
                    return 20000;
                default:
                    return 0;                    
            }

        }

        public Color PaintColor { get { return Owner.PaintColor; } }

        /// <summary>
        /// Call this whenever the gun type changes. It swaps stats and model, keeps ammo within the
        /// new capacity, and moves the barrel tip to the new model's bone.
        /// </summary>
        public void SetupGun(GunTypes gt)
        {
            GunType = gt;
            switch (gt)
            {
                case GunTypes.Basic:
                    MaxAmmo = 50;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 50;
                    FireRate = TimeSpan.FromSeconds(0.25);
                    Accuracy = Angle.FromDegrees(5);
                    FireMode = FireModes.Semi;

                    // _gunModels is indexed by the enum value, so its order must match GunTypes.
                    Model = AvatarPaintballGame.Instance._gunModels[(int)GunTypes.Basic];

                    FullModeOnly = false;
                    Name = "Basic Paintball Gun";
                    break;
                case GunTypes.Improved:
                    
                    MaxAmmo = 50;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 76;
                    FireRate = TimeSpan.FromSeconds(0.125);
                    Accuracy = Angle.FromDegrees(2.5f);
                    FireMode = FireModes.Semi;

                    Model = AvatarPaintballGame.Instance._gunModels[(int)GunTypes.Improved];
                    FullModeOnly = true;
                    Name = "Pro Paintball Gun";
                    break;
                case GunTypes.Shotgun:
                    
                    MaxAmmo = 50;
                    // The shotgun fires five slow paintballs per pull over a 15° cone.
                    ShotsPerFire = 5;
                    ProjectileSpeed = 15;
                    FireRate = TimeSpan.FromSeconds(0.5);
                    Accuracy = Angle.FromDegrees(15);
                    FireMode = FireModes.Semi;

                    Model = AvatarPaintballGame.Instance._gunModels[(int)GunTypes.Shotgun];
                    FullModeOnly = true;
                    Name = "Paint Shotgun";
                    break;
                case GunTypes.Auto:
                    
                    MaxAmmo = 50;
                    ShotsPerFire = 1;
                    ProjectileSpeed = 50;
                    FireRate = TimeSpan.FromSeconds(0.125);
                    Accuracy = Angle.FromDegrees(2.5f);
                    FireMode = FireModes.Auto;

                    Model = AvatarPaintballGame.Instance._gunModels[(int)GunTypes.Auto];

                    FullModeOnly = true;

                    Name = "Paint Machine Gun";
                    break;
            }


            // Every listed type sets MaxAmmo to 50. This clamp matters when ammo was raised above
            // the new capacity.
            if (_ammo > MaxAmmo)
                _ammo = MaxAmmo;

           

            // The new model has its own BarrelTip bone, so the muzzle position and the effect
            // emitter must be moved after Model changes.
            SetBarrelTip();
            EnableDefaultLighting();
            EnablePerPixelLighting();
            
        }
 
      
        public int Ammo
        {
            get { return _ammo; }
            set { _ammo = value; }
        }

        int _ammo; 
        public int MaxAmmo = 30;

        int _shotsPerFire = 1;

        public int ShotsPerFire
        {
            get { return _shotsPerFire; }
            set { _shotsPerFire = value; }
        }

        /// <summary>
        /// Cooldown before the next shot. PullTrigger sets it to FireRate and OnUpdate counts it
        /// down to zero.
        /// </summary>
        TimeSpan _timeToNextShot = TimeSpan.Zero;
        public TimeSpan FireRate = TimeSpan.FromSeconds(.25f);
        public float ProjectileSpeed = 76;
        public Angle Accuracy = Angle.FromDegrees(5f);

        protected Vector3 BarrelTipLocation;

        FastRand _rand = new FastRand();

        AudioEmitter _emitter = new AudioEmitter();

        public bool TriggerState;

        /// <summary>
        /// Added to the barrel tip in gun space before the transform to world space, so paintballs
        /// start half a unit along the gun's local X axis.
        /// </summary>
        public static Vector3 BulletSaftyOffset = new Vector3(0.5f, 0, 0);


        static Gun()
        {
            _random = new Random();
        }     

        public bool ReadyToShoot { get { return (_timeToNextShot <= TimeSpan.Zero); } }
        

        /// <summary>
        /// Field initializers run first, so the gun starts with MaxAmmo 30 and 30 ammo until
        /// SetupGun changes the capacity.
        /// </summary>
        public Gun(PlayerEntity owner):base(AvatarPaintballGame.Instance._gunModels[(int)GunTypes.Basic])
        {
            Owner = owner;
            _ammo = MaxAmmo;
            shootEmitter = _shootEffect.CreateEmitter(AvatarPaintballGame.Instance);
            shootEmitter.Emitting = false;
            Children.Add(shootEmitter);
            shootEmitter.LocalRotation = Quaternion.CreateFromAxisAngle(new Vector3(0,1,0), -MathHelper.PiOver2);
        }
        protected override void OnUpdate(GameTime gameTime)
        {
            // Places the gun's audio emitter at the barrel tip, facing the gun's forward, and
            // moving with the owner.
            _emitter.Forward = Vector3.Transform(new Vector3(0, 0, -1), LocalToWorld);
            _emitter.Position = Vector3.Transform(BarrelTipLocation, LocalToWorld);
            _emitter.Up = Vector3.Up;
            _emitter.Velocity = this.Owner.WorldVelocity;
            
            _timeToNextShot -= gameTime.ElapsedGameTime;
            // The cooldown is clamped at zero. An Auto gun refires on the frame the cooldown drops
            // below zero while the trigger is held, which gives one shot per FireRate. For
            // example, 0.125 s gives 8 shots per second.
            if (_timeToNextShot < TimeSpan.Zero)
            {
                _timeToNextShot = TimeSpan.Zero;
                if (FireMode == FireModes.Auto && TriggerState)
                    PullTrigger(true);
            }
            base.OnUpdate(gameTime);
        }



        private void SetBarrelTip()
        {
            // Needs a bone named "BarrelTip". Its Transform is relative to its parent bone in XNA,
            // and the origin is moved by it.
            ModelBone bTip = Model.Bones["BarrelTip"];

            BarrelTipLocation = Vector3.Transform(Vector3.Zero, bTip.Transform);
            shootEmitter.LocalPosition = BarrelTipLocation;
        }

        public virtual void PullTrigger(bool value)
        {
            // The out-of-ammo click and messages play only when the trigger goes from released to
            // pressed, so holding it does not repeat them.
            if (value == true && TriggerState == false && Ammo <= 0)
            {
                SoundManager.Instance.PlayInstance("NoAmmoClick");
                //lets tell the player it's out of ammo :(
                AvatarPaintballGame.Instance._gameUI.ShowScreenMessage("Out of Ammo");
                AvatarPaintballGame.Instance._gameUI.ShowScreenMessage2("Find An Ammo Powerup");
            }
            // The state is stored before the fire check so OnUpdate's auto-fire sees a held
            // trigger.
            TriggerState = value;
            if (value == true && _ammo > 0 && ReadyToShoot)
            {
                int numShots = _shotsPerFire;
                // With 3 ammo left and a shotgun's 5 shots per pull, numShots becomes 3 and ammo
                // ends at 0.
                if (_ammo < _shotsPerFire) //allow for less than _shotspershot
                    numShots = _ammo;

                _ammo -= numShots;

                

                // Only the seed and shot count go into the message. The paintballs are created in
                // ProcessShootMessage.
                int seed = AvatarPaintballGame.Instance._rand.Next();
                Network.Messages.ShootMessage.Send((Microsoft.Xna.Framework.Net.LocalNetworkGamer)Owner.Gamer, seed, numShots);

                _timeToNextShot = FireRate;
            }
        }

        public void ProcessShootMessage(int seed, int shots)
        {
            // A gun not in a scene has nowhere to add paintballs.
            if (Scene == null) return;

            _rand.Seed = seed;

            float accuracyMult = 1.0f;
            // Running widens spread by 1.5 and walking by 1.2. Owner.AccuracyMult is applied on
            // top of that per shot.
            if (Owner.IsRunning) accuracyMult *= 1.5f;
            else if (Owner.IsMoving) accuracyMult *= 1.2f;

            for (int i = 0; i < shots; i++)
            {
                // Each pellet counts as a shot fired, so one shotgun pull adds 5.
                Owner.Stats.ShotsFired++;

                PaintBall p = PaintBall.Create(Owner, PaintColor);

                

                Vector3 worldPos = Vector3.Transform(BarrelTipLocation + BulletSaftyOffset, LocalToWorld);

                Scene.Children.Add(p);
                p.LocalPosition = worldPos;
                p.SetInitalPosition(worldPos);

                // Yaw spread is half of pitch spread. A Basic gun (5°) held still with
                // AccuracyMult 1 and a draw of 1 pitches 5° and yaws 2.5°; while running these
                // become 7.5° and 3.75°.
                Quaternion qY = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)(_rand.GetNextValue(-1, 1) * Accuracy.Radians * accuracyMult * Owner.AccuracyMult / 2));
                Quaternion qX = Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(_rand.GetNextValue(-1, 1) * Accuracy.Radians * accuracyMult * Owner.AccuracyMult));


                // The aim follows the owner's rotation plus the spread, not the gun's own
                // orientation.
                Vector3 direction = Vector3.Transform(Vector3.Forward, qX * qY * Owner.LocalRotation);

                direction.Normalize();

                p.WorldAcceleration = Scene.Gravity;
                p.LocalVelocity = direction * ProjectileSpeed;
                p.LocalScale = new Vector3(3,3,3);

            }

            // The sound plays once per message, not once per pellet.
            if (GunType == GunTypes.Shotgun)
                SoundManager.Instance.PlayInstance("Shotgun", AvatarPaintballGame.Instance.Listener, Owner.Emitter);
            else
                SoundManager.Instance.PlayInstance("Shoot", AvatarPaintballGame.Instance.Listener, Owner.Emitter);

            shootEmitter.Emitting = true;
        }

    }
}
