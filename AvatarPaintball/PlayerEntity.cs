/*
 * Represents one paintball player as an animated avatar. It turns controller input into turning,
 * movement, animation, firing and gun switching, and runs four timed power-ups that count down
 * every update and drive visibility, sounds and particle effects. It pushes the player out of the
 * arena's hull and obstacle polygons, falling back to the last accepted position. Every
 * constructor runs Setup, which builds the gun, emitters, indicator and cameras before any update
 * uses them. Connect must attach a NetworkGamer before IsLocal, PlayerName or a gun change is
 * used. ProcessInput computes SpeedMult before calling UpdateAnimation, which scales the animation
 * speed and the velocity with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRANOVAN.XNA.Avatars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages;
using DRANOVAN.XNA.Drawing.Particles;
using DRANOVAN.XNA.Games.AvatarPaintBall.Effects;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using DRANOVAN.XNA.Audio;
using DRANOVAN.XNA.Drawing.Drawing2D;
using DRANOVAN.XNA.Avatars.Actions;
using DRANOVAN.XNA.Input;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class PlayerEntity : Avatar
    {
        /// <summary>
        /// One streak emitter per body bone: chest, hip and waist. Setup fills all three, and
        /// OnUpdate switches each one on every frame, so Setup must run before the first update.
        /// </summary>
        private ParticleEmitter[] _streakEmitters = new ParticleEmitter[3];
        /// <summary>
        /// Radius of the player's collision circle on the XZ plane. The squared form lets
        /// ResolveCollsion compare it with squared lengths without a square root (0.25 → 0.0625).
        /// </summary>
        public const float CollsionRadius = 0.25f;
        public const float CollsionRadiusSq = CollsionRadius * CollsionRadius;
        public AudioEmitter Emitter = new AudioEmitter();
        private ShieldBubble _shieldBubble = new ShieldBubble();
        /// <summary>
        /// Built when the field is initialised, so the game's power-up model array must already be
        /// loaded when a PlayerEntity is constructed.
        /// </summary>
        private ModelEntity _accuracyIndicator = new ModelEntity(AvatarPaintballGame.Instance._powerUpModels[2]);
        private bool _isMoveing = false;
        private bool _isRunning = false;
        private bool IsSprinting = false;
        /// <summary>
        /// Sprint stamina in the range 0 to 1. OnUpdate drains it while sprinting and refills it
        /// otherwise, and ProcessInput scales the sprint bonus by it.
        /// </summary>
        private float RunAmount = 1f;
        /// <summary>
        /// Rebuilt on every ProcessInput call and applied by UpdateAnimation to both the animation
        /// speed and the velocity.
        /// </summary>
        public float SpeedMult = 1f;
        private const float RunMultiplier = 2f;
        private const float SpeedPowerUpMultiplier = 2f;
        /// <summary>
        /// Full stamina lasts 10 s of sprinting. An empty bar refills in 5 s, so at 60 fps it
        /// drains 1/600 and refills 1/300 per frame.
        /// </summary>
        private static readonly TimeSpan TotalRunTime = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan RunChargeTime = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Each power-up is active while its timer is above zero. Give* methods reset the timer to
        /// the full duration rather than adding to what remains.
        /// </summary>
        public TimeSpan SpeedPowerUpTimer = TimeSpan.Zero;
        private static readonly TimeSpan SpeedPowerUpTime = TimeSpan.FromSeconds(8);
        public float AccuracyMult = 1f;
        private const float AccuracyPowerUpMultiplier = 2f;
        public TimeSpan AccuracyPowerUpTimer = TimeSpan.Zero;
        private static readonly TimeSpan AccuracyPowerUpTime = TimeSpan.FromSeconds(8);
        public TimeSpan ShieldPowerUpTimer = TimeSpan.Zero;
        private static readonly TimeSpan ShieldPowerUpTime = TimeSpan.FromSeconds(8);
        public TimeSpan StealthPowerUpTimer = TimeSpan.Zero;
        private static readonly TimeSpan StealthPowerUpTime = TimeSpan.FromSeconds(8);
        /// <summary>
        /// Looping cues are kept so they can be stopped on a re-grant, on expiry or in
        /// StopAllSounds, and re-positioned in 3D each frame.
        /// </summary>
        private Cue _speedCue;
        private Cue _shieldCue;
        private Cue _accuracyCue;


        /// <summary>
        /// Effect templates are static and shared by all players. Each emitter created from them
        /// belongs to a single entity.
        /// </summary>
        private static StreakEffect _streakEffect = new StreakEffect();
        private static DustEffect _dustEffect = new DustEffect();
        private static BlueSmokePuffEffect _puffEffect = new BlueSmokePuffEffect();
        private static SmokePuffEffect _whitePuffEffect = new SmokePuffEffect();
        private static DustWaveEffect _dustWaveEffect = new DustWaveEffect();
        private static StarEffect _starEffect = new StarEffect();
        /// <summary>
        /// Counts down in animation time, so footsteps speed up with AnimationSpeed.
        /// </summary>
        private TimeSpan _footStepTimer = TimeSpan.Zero;
        public bool IsMoving { get { return _isMoveing; } }
        public bool IsRunning { get { return _isRunning; } }
        ParticleEmitter _dustEmitter;

        /// <summary>
        /// The puff is parented to the environment rather than to the player, so it stays where
        /// stealth ended. It sits 0.05 above the ground at the player's XZ position and is rotated
        /// a quarter turn about X, like the other ground effects.
        /// </summary>
        public void PlayStealthEffect(Environment environment)
        {
            Vector3 pos = WorldPosition;
            SoundManager.Instance.PlayInstance("Poof", AvatarPaintballGame.Instance.Listener, Emitter);
            ParticleEmitter wavePuff = _whitePuffEffect.CreateEmitter(AvatarPaintballGame.Instance);
            environment.Children.Add(wavePuff);
            wavePuff.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2f);
            wavePuff.LocalPosition = new Vector3(pos.X, 0.05f, pos.Z);
            wavePuff.Emitting = true;
        }

        /// <summary>
        /// Spawns a PraxisWave at height 1 plus a dust wave and a blue puff at ground level. All
        /// three are parented to the environment at the player's current XZ position, so they do
        /// not follow the player.
        /// </summary>
        public void PlayTeleportEffect(Environment environment)
        {
            Vector3 pos = WorldPosition;
            SoundManager.Instance.PlayInstance("Teleport", AvatarPaintballGame.Instance.Listener, Emitter);
            ParticleEmitter wave = _dustWaveEffect.CreateEmitter(AvatarPaintballGame.Instance);
            ParticleEmitter puff = _puffEffect.CreateEmitter(AvatarPaintballGame.Instance);
            PraxisWave p = new PraxisWave();
            p.LocalPosition = new Vector3(pos.X, 1, pos.Z);
            environment.Children.Add(p);
            environment.Children.Add(wave);
            wave.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2f);
            wave.LocalPosition = new Vector3(pos.X, 0.05f, pos.Z);
            wave.Emitting = true;
            environment.Children.Add(puff);
            puff.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2f);
            puff.LocalPosition = new Vector3(pos.X, 0.05f, pos.Z);
            puff.Emitting = true;
        }


        ParticleEmitter _starEmitter1;
        ParticleEmitter _starEmitter2;
        /// <summary>
        /// Calling with true twice does nothing the second time. Calling with false removes both
        /// emitters. Only _starEmitter1 is checked because the two emitters are always created and
        /// cleared together.
        /// </summary>
        public void ShowStars(bool value)
        {
            if (value)
            {
                if (_starEmitter1 == null)
                {
                    _starEmitter1 = _starEffect.CreateEmitter(AvatarPaintballGame.Instance);
                    _starEmitter1.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2f);
                    _starEmitter1.LocalPosition = new Vector3(1, 0f, 1);
                    _starEmitter1.Emitting = true;
                    this.Children.Add(_starEmitter1);
                    _starEmitter2 = _starEffect.CreateEmitter(AvatarPaintballGame.Instance);
                    _starEmitter2.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2f);
                    _starEmitter2.LocalPosition = new Vector3(-1, 0f, 1);
                    _starEmitter2.Emitting = true;
                    this.Children.Add(_starEmitter2);
                }
            }
            else
            {
                if (_starEmitter1 != null)
                {
                    this.Children.Remove(_starEmitter1);
                    this.Children.Remove(_starEmitter2);
                    _starEmitter1 = null;
                    _starEmitter2 = null;
                }
            }
        }

        public bool HasSpeedPowerUp
        {
            get { return this.SpeedPowerUpTimer > TimeSpan.Zero; }
        }

        /// <summary>
        /// A re-grant restarts the 8 s timer and stops any playing cue at once before starting a
        /// new one, so loops never overlap.
        /// </summary>
        public void GiveSpeedPowerUp()
        {
            SpeedPowerUpTimer = PlayerEntity.SpeedPowerUpTime;
            if (_speedCue != null)
            {
                if(_speedCue.IsPlaying)
                    _speedCue.Stop(AudioStopOptions.Immediate);
            }
            _speedCue = SoundManager.Instance.PlayInstance("HyperSpeed", AvatarPaintballGame.Instance.Listener, Emitter);
        }
        /// <summary>
        /// Also refills sprint stamina. With all timers at zero, the next OnUpdate hides the shield
        /// bubble and the indicator, resets AccuracyMult and makes the player visible, without the
        /// stealth poof because hadStealth is false.
        /// </summary>
        public void ClearPowerUps()
        {
            StopAllSounds();
            RunAmount = 1;
            AccuracyPowerUpTimer = TimeSpan.Zero;
            ShieldPowerUpTimer = TimeSpan.Zero;
            StealthPowerUpTimer = TimeSpan.Zero;
            SpeedPowerUpTimer = TimeSpan.Zero;
        }

        public bool HasAccuracyPowerUp
        {
            get { return this.AccuracyPowerUpTimer > TimeSpan.Zero; }
        }
        /// <summary>
        /// The scrape is a one-shot sound that is not tracked. Only the sonar loop is kept, so it
        /// can be stopped and spatialised.
        /// </summary>
        public void GiveAccuracyPowerUp()
        {
            AccuracyPowerUpTimer = PlayerEntity.AccuracyPowerUpTime;
            if (_accuracyCue != null)
            {
                if (_accuracyCue.IsPlaying)
                    _accuracyCue.Stop(AudioStopOptions.Immediate);
            }
            SoundManager.Instance.PlayInstance("Scrape", AvatarPaintballGame.Instance.Listener, Emitter);
            _accuracyCue = SoundManager.Instance.PlayInstance("Sonar", AvatarPaintballGame.Instance.Listener, Emitter);
        }

        public bool HasShieldPowerUp
        {
            get { return this.ShieldPowerUpTimer > TimeSpan.Zero; }
        }
        public void GiveShieldPowerUp()
        {
            ShieldPowerUpTimer = PlayerEntity.ShieldPowerUpTime;
            if (_shieldCue != null)
            {
                if (_shieldCue.IsPlaying)
                    _shieldCue.Stop(AudioStopOptions.Immediate);
            }
            _shieldCue = SoundManager.Instance.PlayInstance("Shield", AvatarPaintballGame.Instance.Listener, Emitter);
        }

        public bool HasStealthPowerUp
        {
            get { return this.StealthPowerUpTimer > TimeSpan.Zero; }
        }
        /// <summary>
        /// Has no sound. OnUpdate hides the player while this timer runs.
        /// </summary>
        public void GiveStealthPowerUp()
        {
            StealthPowerUpTimer = PlayerEntity.StealthPowerUpTime;
        }

        private bool _isActive = true;
        /// <summary>
        /// When false, ProcessInput only releases the trigger, footsteps stop, and other players'
        /// indicators skip this player.
        /// </summary>
        public bool IsActive { get { return _isActive; } set { _isActive = value; } }
        public Color PaintColor = Color.Magenta;

        /// <summary>
        /// Adds to both the per-round score and the lifetime total. The lifetime total is what
        /// ProcessInput checks for gun unlocks.
        /// </summary>
        public void AddPoints(int points)
        {
            Points += points;
            Stats.TotalPoints += points;
        }
        public int Points = 0;
        public PlayerStats Stats = new PlayerStats(); 

        /// <summary>
        /// The active camera is either the behind or the third-person camera (see ToggleViews). The
        /// front camera is shown only while the right stick is held, and the overhead camera is not
        /// selected in this class.
        /// </summary>
        private LookAtCamera _activeCamera;
        public LookAtCamera ActiveCamera { get { return _activeCamera; } }
        private LookAtCamera _behindCamera;
        public LookAtCamera CameraBehind { get { return _behindCamera; } }
        private LookAtCamera _3rdPersonCamera;
        public LookAtCamera Camera3rdPerson { get { return _3rdPersonCamera; } }
        private LookAtCamera _overHeadCamera;
        public LookAtCamera CameraOverHead { get { return _overHeadCamera; } }
        private LookAtCamera _frontCamera;
        public LookAtCamera CameraFront { get { return _frontCamera; } }
        private NetworkGamer _gamer;
        public NetworkGamer Gamer
        {
            get { return _gamer; }
        }
        /// <summary>
        /// Reads _gamer, so it is valid only after Connect.
        /// </summary>
        public bool IsLocal
        {
            get { return _gamer.IsLocal; }
        }

        public Microsoft.Xna.Framework.GamerServices.GamerProfile Profile;

        public string PlayerName
        {
            get { return _gamer.Gamertag; }
        }
        public Gun Gun;
        /// <summary>
        /// Parents the gun to the right wrist bone so it follows the hand animation. The fixed
        /// offset, scale and rotation set its placement relative to that bone.
        /// </summary>
        public void SetGun()
        {
            Gun = new Gun(this);
            Gun.SetupGun(Gun.GunTypes.Basic);

            Gun.LocalPosition = new Vector3(0.063140124f, 0.059236065f, -0.042711258f);
            Gun.LocalScale = new Vector3(0.9069621f, 0.9069621f, 0.9069621f);
            Gun.LocalRotation = new Quaternion(0.0197355f, 0.1938551f, 0.09934044f, 0.975788f);
            
            GetAvatarPart(AvatarBone.RightWrist).Children.Add(Gun);
        }
        /// <summary>
        /// walkAmount is the left stick's Y and strafeAmount its X. The larger magnitude is tested
        /// against a 0.1 dead zone. A positive walkAmount gives negative Z velocity, so forward is
        /// −Z.
        /// </summary>
        public void UpdateAnimation(float walkAmount, float strafeAmount)
        {

            float walkAmountMag = Math.Abs(walkAmount);
            float strafeAmountMag = Math.Abs(strafeAmount);
            float moveMag = Math.Max(walkAmountMag, strafeAmountMag);

            _isRunning = false;

            // Inside the dead zone the Stand and HoldGun pair is installed only if Stand is
            // missing, which avoids restarting it every frame. The method returns before SpeedMult
            // is applied and reports not moving.
            if (moveMag < 0.1f)
            {
                this.LocalVelocity = Vector3.Zero;
                if (!CurrentAnimations.Contains(AnimationID.Stand))
                {
                    this.AnimationSpeed = 1;
                    this.CurrentAnimations.Clear();
                    this.CurrentAnimations.Add(AnimationID.Stand);

                    this.CurrentAnimations.Add(AnimationID.HoldGun);
                }
                _isMoveing = false;
                return;
            }

            float zVelot = 0f;
            float forwardSpeed = 4.0f;
            // The walk band ramps from 0 at 0.1 to 1 at 0.5 and keeps rising up to 0.8: stick 0.3
            // gives scaler 0.5 and Z speed 0.4735. The Max(0) handles strafe-only input, where
            // walk is below 0.1 and Z speed must be 0.
            if (walkAmountMag < 0.8f)
            {
                float scaler = Math.Max(0f, (walkAmountMag - 0.1f) / 0.4f);
                if (walkAmount < 0)
                {
                    zVelot = scaler * (0.947f);
                }
                else
                {
                    zVelot = -scaler * (0.947f);
                }
            }
            else
            {
                // This reduces to walkAmountMag, so the stick maps straight onto 4 units per
                // second: 0.8 gives 3.2 and full stick gives 4.0. Running sets the shorter
                // footstep interval.
                float scaler = 0.8f + (walkAmountMag - 0.8f);
                if (walkAmount < 0)
                {
                    zVelot = scaler * (forwardSpeed);
                }
                else
                {
                    zVelot = -scaler * (forwardSpeed);
                }
                _isRunning = true;
            }

            // The clip follows the dominant stick axis, and a tie goes to the strafe branch. Clear
            // and Add run only when the wanted clip is missing, so a playing clip is never
            // restarted. HoldGun is always layered on top.
            if (walkAmountMag > strafeAmountMag)
            {
                if (walkAmountMag < 0.8f)
                {
                    // No Max(0) is needed here because this branch needs walk to be dominant, and
                    // therefore at least 0.1.
                    float scaler = (walkAmountMag - 0.1f) / 0.4f;
                    if (walkAmount < 0)
                    {
                        if (!CurrentAnimations.Contains(AnimationID.WalkingBackwards))
                        {
                            this.CurrentAnimations.Clear();
                            this.CurrentAnimations.Add(AnimationID.WalkingBackwards);
                            this.CurrentAnimations.Add(AnimationID.HoldGun);
                        }
                    }
                    else
                    {
                        if (!CurrentAnimations.Contains(AnimationID.Walking))
                        {
                            this.CurrentAnimations.Clear();
                            this.CurrentAnimations.Add(AnimationID.Walking);
                            this.CurrentAnimations.Add(AnimationID.HoldGun);
                        }
                    }
                    this.AnimationSpeed = scaler;
                }
                else
                {
                    float scaler = 0.8f + (walkAmountMag - 0.8f);
                    if (walkAmount < 0)
                    {
                        if (!CurrentAnimations.Contains(AnimationID.RunningBackwards))
                        {
                            this.CurrentAnimations.Clear();
                            this.CurrentAnimations.Add(AnimationID.RunningBackwards);
                            this.CurrentAnimations.Add(AnimationID.HoldGun);
                        }
                    }
                    else
                    {
                        this.LocalVelocity = new Vector3(strafeAmount * (0.947f), 0f, -scaler * (forwardSpeed));
                        if (!CurrentAnimations.Contains(AnimationID.Running))
                        {
                            this.CurrentAnimations.Clear();
                            this.CurrentAnimations.Add(AnimationID.Running);
                            this.CurrentAnimations.Add(AnimationID.HoldGun);
                        }
                    }
                    this.AnimationSpeed = scaler;
                }
            }
            else
            {
                // No separate strafe clip is used: sideways movement plays Walking or Running, at
                // a speed equal to the strafe magnitude.
                if (strafeAmountMag > 0.1f)
                {
                    if (moveMag > 0.8f)
                    {
                        if (!CurrentAnimations.Contains(AnimationID.Running))
                        {
                            this.CurrentAnimations.Clear();
                            this.CurrentAnimations.Add(AnimationID.Running);
                            this.CurrentAnimations.Add(AnimationID.HoldGun);
                        }
                    }
                    else
                    {
                        if (!CurrentAnimations.Contains(AnimationID.Walking))
                        {
                            this.CurrentAnimations.Clear();
                            this.CurrentAnimations.Add(AnimationID.Walking);
                            this.CurrentAnimations.Add(AnimationID.HoldGun);
                        }
                    }
                    this.AnimationSpeed = strafeAmountMag;
                }
            }

            // Final velocity is strafe × 4 on X and zVelot on Z, then both velocity and animation
            // speed are scaled by SpeedMult. Full forward at the base 1.25 gives −5. With a
            // full-stamina sprint (3.25) it gives −13, and −26 with the speed power-up as well.
            this.LocalVelocity = new Vector3(strafeAmount * (forwardSpeed), 0f, zVelot);
            AnimationSpeed *= SpeedMult;
            this.LocalVelocity *= SpeedMult;
            _isMoveing = true;
        }

        /// <summary>
        /// The last position that passed every collision check, which a failed resolve restores. It
        /// starts at the origin.
        /// </summary>
        Vector3 lastGoodPosition = Vector3.Zero;
        /// <summary>
        /// A reused scratch list, so each collision query avoids a new allocation.
        /// </summary>
        List<Polygon2D> colPoly = new System.Collections.Generic.List<Polygon2D>();
        /// <summary>
        /// Handles only Environment collisions. Each pass first keeps the player inside the main
        /// hull, then pushes them out of the shoot-hit and shoot-through obstacle polygons. Passes
        /// repeat while something moved, up to three, and base resolution always runs afterwards.
        /// </summary>
        public override bool ResolveCollsion(Entity e, out Plane collsionPlane)
        {
            if (e is Environment)
            {
                bool moved = false;
                bool goodPos = true;
                int count=0;
                do
                {
                    goodPos = true;
                    count++;
                    moved = false;
                    //trust main hull first
                    Environment env = (Environment)e;
                    Vector3 wp = WorldPosition;
                    Vector2 wp2 = new Vector2(wp.X, wp.Z);
                    Polygon2D hull = env.CollsionHull;
                    Vector2 v2 = hull.ShortestVectorTo(wp2);
                    //player is the wrong side of the wall!
                    float lengthSquared = v2.LengthSquared();
                    float diff = CollsionRadiusSq - lengthSquared;
                    // Pushes only when the distance to the hull edge is below the radius by more
                    // than 0.001 in squared units. A distance of 0.2 gives 0.0225 and pushes,
                    // while 0.249 gives about 0.0005 and does not.
                    if (diff>0.001f)
                    {
                        float length = (float)Math.Sqrt(lengthSquared);
                        v2.Normalize(); 
                        Vector3 v3 = new Vector3(v2.X, 0, v2.Y);
                        v3.Normalize();
                        // The step is radius − distance when inside and radius + distance when
                        // outside, for example 0.05 or 0.45 at distance 0.2. The sign flips
                        // because the player belongs inside the hull.
                        if (hull.Contains(wp2))
                            LocalPosition -= v3 * (CollsionRadius - length);
                        else
                            LocalPosition += v3 * (CollsionRadius + length);
                        collsionPlane = new Plane(v3, 1);
                        // Re-reads the position so the obstacle tests below use the corrected
                        // spot.
                        wp = WorldPosition;
                        wp2 = new Vector2(wp.X, wp.Z);
                        moved = true;

                    }
                    else if(!hull.Contains(wp2))
                    {
                        goodPos = false;
                    }

                    // A 0.5 × 0.5 square centred on the player, one radius each side, used to
                    // query both obstacle collections.
                    RectangleF testArea = new RectangleF(wp.X - PlayerEntity.CollsionRadius, wp.Z - PlayerEntity.CollsionRadius, 0.5f, 0.5f);
                    colPoly.Clear();
                    env.ShootHitCollsion.GetIntersectingPolys(testArea,
                        colPoly);
                    env.ShootThroughCollsion.GetIntersectingPolys(testArea,
                        colPoly);
                    for (int i = 0; i < colPoly.Count; i++)
                    {
                        Polygon2D p = colPoly[i];
                        // A cheap box test rejects polygons before the exact distance test.
                        // testArea is rebuilt after each push, so later polygons are tested
                        // against the new position.
                        if (testArea.IntersectsWith(p.BoundingBox))
                        {
                            Vector2 v = p.ShortestVectorTo(wp2);
                            float lengthSq2 = v.LengthSquared();
                            float diff2 = CollsionRadiusSq - lengthSq2;
                            if (diff2 > 0.001)
                            {
                                float lengthM = (float)Math.Sqrt(lengthSq2);
                                Vector3 v3 = new Vector3(v.X, 0, v.Y);
                                v3.Normalize();

                                // Obstacles are the reverse of the hull: the player belongs
                                // outside, so the longer radius + distance step applies when the
                                // centre is inside.
                                if (p.Contains(wp2))
                                    LocalPosition += v3 * (CollsionRadius + lengthM);
                                else
                                    LocalPosition -= v3 * (CollsionRadius - lengthM);
                                wp = WorldPosition;
                                wp2 = new Vector2(wp.X, wp.Z);
                                testArea = new RectangleF(wp.X - PlayerEntity.CollsionRadius, wp.Z - PlayerEntity.CollsionRadius, 0.5f, 0.5f);
                                moved = true;
                            }
                            else if(p.Contains(wp2))
                            {
                                goodPos = false;
                            }
                        }
                    }
                } while (moved && count<3);
                // count reaches 3 whenever a third pass ran, whether or not it moved, so any
                // position that still needed a third pass is rejected.
                if (count >= 3)
                {
                    goodPos = false;
                }
                // Accepted positions become the new fallback. Otherwise the player snaps back to
                // the last accepted one, which is the origin before any success.
                if (goodPos)
                    lastGoodPosition = LocalPosition;
                else
                    LocalPosition = lastGoodPosition;
            }
            return base.ResolveCollsion(e, out collsionPlane);
        }

        /// <summary>
        /// Per-frame input handling: cameras, yaw, trigger, scoreboard, gun cycling, then
        /// SpeedMult. SpeedMult must be set before UpdateAnimation, which applies it.
        /// </summary>
        public void ProcessInput(GameController controller, GameTime gameTime)
        {
            // Releases a held trigger so an inactive player stops firing, then ignores all other
            // input, leaving the camera and animation as they were.
            if (!IsActive)
            {
                if (Gun.TriggerState)
                    Gun.PullTrigger(false);
                return;
            }
            if (controller.PressedButtons.X == ButtonState.Pressed)
            {
                ToggleViews();
            }
            // Holding the right stick shows the front camera. Releasing it restores the active
            // camera on the next frame.
            if (controller.CurrentState.Buttons.RightStick == ButtonState.Pressed)
            {
                AvatarPaintballGame.Instance._gameScreen.Scene.ActiveCamera = _frontCamera;
            }
            else
            {
                AvatarPaintballGame.Instance._gameScreen.Scene.ActiveCamera = _activeCamera;
            }
            // The stick's Y goes to walk and its X to strafe, despite the variable names.
            float moveX = controller.CurrentState.ThumbSticks.Left.Y;
            float lookX = controller.CurrentState.ThumbSticks.Right.X;
            float moveZ = controller.CurrentState.ThumbSticks.Left.X;

            IsSprinting = false;
            if (controller.CurrentState.Triggers.Left>0.5f)
                IsSprinting = true;
            Angle a = Angle.FromDegrees(180);
            // lookX × |lookX| keeps the sign but softens small deflections. Full stick turns 180°
            // per second, and half stick 0.25 × 180 = 45° per second.
            this.LocalRotation *= Quaternion.CreateFromAxisAngle(-Vector3.Up, (float)(lookX * Math.Abs(lookX) *(a.Radians * gameTime.ElapsedGameTime.TotalSeconds)));

            // Fires only on the frame the trigger crosses above 0.5, and releases once it drops
            // below 0.5 while held. Exactly 0.5 changes nothing.
            if (controller.CurrentState.Triggers.Right > 0.5f)
            {
                if (controller.LastState.Triggers.Right <= 0.5f)
                {
                    Gun.PullTrigger(true);
                }
            }
            else if (Gun.TriggerState && controller.CurrentState.Triggers.Right < 0.5f)
                Gun.PullTrigger(false);

            AvatarPaintballGame.Instance._gameUI.ShowScores = controller.CurrentState.Buttons.LeftShoulder == ButtonState.Pressed;

            // Cycles Basic → Improved → Shotgun → Auto → Basic. A locked next gun falls back to
            // Basic. If that equals the current gun, for example on Basic with Improved locked, an
            // error sound plays. The change is sent to the network before being applied locally.
            // In trial mode the marketplace opens instead.
            if (controller.PressedButtons.RightShoulder == ButtonState.Pressed)
            {
                if (!Guide.IsTrialMode)
                {
                    Gun.GunTypes newGun = Gun.GunTypes.Basic;
                    switch (Gun.GunType)
                    {
                        case Gun.GunTypes.Basic:
                            newGun = Gun.GunTypes.Improved;
                            break;
                        case Gun.GunTypes.Improved:
                            newGun = Gun.GunTypes.Shotgun;
                            break;
                        case Gun.GunTypes.Shotgun:
                            newGun = Gun.GunTypes.Auto;
                            break;
                        case Gun.GunTypes.Auto:
                            newGun = Gun.GunTypes.Basic;
                            break;
                    }

                    if (Gun.GetPointsRequired(newGun) > Stats.TotalPoints && !Stats.UnlockAll)
                        newGun = Gun.GunTypes.Basic;

                    if (Gun.GunType != newGun)
                    {
                        GunChangeMessage.Send((LocalNetworkGamer)Gamer, newGun);
                        this.Gun.SetupGun(newGun);
                        SoundManager.Instance.PlayInstance("Cock", AvatarPaintballGame.Instance.Listener, Emitter);

                    }
                    else
                    {
                        SoundManager.Instance.PlayInstance("MenuError");
                    }
                }
                else
                {
                    AvatarPaintballGame.Instance.ShowMarketPlace(controller.PlayerIndex);
                }
            }


            // Base 1.25, plus up to 2 scaled by stamina while sprinting, doubled by the speed
            // power-up. A half-stamina sprint gives 2.25, or 4.5 with the power-up.
            SpeedMult = 1.25f;
            if (IsSprinting)
                SpeedMult += RunAmount * RunMultiplier;
            if (HasSpeedPowerUp)
            {
                SpeedMult *= SpeedPowerUpMultiplier;
            }


            UpdateAnimation(moveX, moveZ);
        }

        /// <summary>
        /// Only the game's own player drives the listener, placed 1.8 above the feet and facing
        /// local −Z in world space. Every player updates its own emitter and re-spatialises its
        /// playing cues.
        /// </summary>
        private void UpdateAudio(Microsoft.Xna.Framework.GameTime gameTime)
        {
            Vector3 forward = new Vector3(0, 0, -1);
            forward = Vector3.TransformNormal(forward, LocalToWorld);
            if (AvatarPaintballGame.Instance._player == this)
            {
                AvatarPaintballGame.Instance.Listener.Position = this.WorldPosition + new Vector3(0,1.8f,0);
                AvatarPaintballGame.Instance.Listener.Forward = forward;
                AvatarPaintballGame.Instance.Listener.Up = new Vector3(0, 1, 0);
                AvatarPaintballGame.Instance.Listener.Velocity = this.WorldVelocity;
            }
            Emitter.Position = this.WorldPosition;
            Emitter.Forward = forward;
            Emitter.Up = Vector3.Up;
            Emitter.Velocity = this.WorldVelocity;

            if (_speedCue != null)
            {
                if (_speedCue.IsPlaying)
                    _speedCue.Apply3D(AvatarPaintballGame.Instance.Listener, Emitter);
            }
            if (_shieldCue != null)
            {
                if (_shieldCue.IsPlaying)
                    _shieldCue.Apply3D(AvatarPaintballGame.Instance.Listener, Emitter);
            }


            if (_accuracyCue != null)
            {
                if (_accuracyCue.IsPlaying)
                    _accuracyCue.Apply3D(AvatarPaintballGame.Instance.Listener, Emitter);
            }

            if (IsMoving && IsActive)
            {
                // Elapsed time is scaled by AnimationSpeed. At speed 2 the 0.5 s walking interval
                // passes in 0.25 real seconds. Running uses 0.4 s.
                _footStepTimer -= TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * AnimationSpeed);
                if (_footStepTimer <= TimeSpan.Zero)
                {
                    SoundManager.Instance.PlayInstance("FootStep", AvatarPaintballGame.Instance.Listener, Emitter);
                    if (IsRunning)
                        _footStepTimer = TimeSpan.FromSeconds(0.4f);
                    else
                        _footStepTimer = TimeSpan.FromSeconds(0.5f);
                }
            }
        }

        /// <summary>
        /// Stops only the three tracked loops. One-shot sounds already started keep playing.
        /// </summary>
        public void StopAllSounds()
        {
            if (_shieldCue != null)
            {
                if (_shieldCue.IsPlaying)
                    _shieldCue.Stop(AudioStopOptions.Immediate);
            }
            if (_speedCue != null)
            {
                if (_speedCue.IsPlaying)
                    _speedCue.Stop(AudioStopOptions.Immediate);
            }
            if (_accuracyCue != null)
            {
                if (_accuracyCue.IsPlaying)
                    _accuracyCue.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Runs audio, the indicator, stamina, the four power-up timers and the emitters, then base
        /// update. The timers turn into visibility and cue changes here.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            UpdateAudio(gameTime);
            #region Accuracy Indicator
            {
                // Targets the nearest other active player by squared distance. Only if there is
                // none does it fall back to the nearest DummyAvatar among the environment's game
                // items.
                Entity nearestEntity = null;
                Vector3 wp = this.WorldPosition;
                float dist = float.MaxValue;
                foreach (KeyValuePair<NetworkGamer, PlayerEntity> item in AvatarPaintballGame.Instance._netPlayers)
                {
                    if (item.Value != this && item.Value.IsActive)
                    {
                        Vector3 itemWp = item.Value.WorldPosition;
                        float diff = Vector3.DistanceSquared(wp, itemWp);
                        if (diff < dist)
                        {
                            dist = diff;
                            nearestEntity = item.Value;
                        }
                    }
                }
                if (nearestEntity == null)
                {
                    foreach (KeyValuePair<int, GameItemEntity> item in AvatarPaintballGame.Instance._environment._gameItems)
                    {
                        if (item.Value is DummyAvatar)
                        {
                            Vector3 entityWp = item.Value.WorldPosition;
                            float diff = Vector3.DistanceSquared(wp, entityWp);
                            if (diff < dist)
                            {
                                dist = diff;
                                nearestEntity = item.Value;
                            }
                        }
                    }
                }
                if (nearestEntity != null)
                {
                    Vector3 entityWp = nearestEntity.WorldPosition;
                    entityWp.Y = 0;
                    Vector3 wpXZ = WorldPosition;
                    wpXZ.Y = 0;
                    // The direction to the target is flattened to XZ and turned into a world
                    // matrix, then moved into the player's local space. Decompose is used only for
                    // its rotation, with wp and wpXZ reused as scratch outputs, and a further
                    // quarter turn about Up is applied.
                    Vector3 forward = entityWp - wpXZ;
                    Matrix lookatMat = Matrix.CreateWorld(new Vector3(WorldPosition.X, 0, WorldPosition.Z), forward, Vector3.Up);
                    lookatMat *= this.WorldToLocal;
                    Quaternion lookatRotation;
                    lookatMat.Decompose(out wp, out lookatRotation, out wpXZ);
                    _accuracyIndicator.LocalRotation = lookatRotation * Quaternion.CreateFromAxisAngle(Vector3.Up, (float)-Math.PI / 2);
                }
                else
                {
                    // With no target at all, the indicator spins at 3 radians per second.
                    _accuracyIndicator.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, 3 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                }
            }
            #endregion
            // One second of sprinting from full leaves 0.9. One second of rest adds 0.2, clamped
            // to 0–1.
            if (IsSprinting)
            {
                RunAmount -= (float)(gameTime.ElapsedGameTime.TotalSeconds / TotalRunTime.TotalSeconds);
                RunAmount = Math.Max(0, RunAmount);
            }
            else
            {
                RunAmount += (float)(gameTime.ElapsedGameTime.TotalSeconds / RunChargeTime.TotalSeconds);
                RunAmount = Math.Min(1, RunAmount);
            }
            // The bubble shows while the timer stays non-negative after the subtraction. Once it
            // goes negative the timer clamps to zero, and the bubble and its loop stop.
            ShieldPowerUpTimer -= gameTime.ElapsedGameTime;
            if (ShieldPowerUpTimer < TimeSpan.Zero)
            {
                ShieldPowerUpTimer = TimeSpan.Zero;
                _shieldBubble.Visible = false;
                if (_shieldCue != null)
                {
                    if (_shieldCue.IsPlaying)
                        _shieldCue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                _shieldBubble.Visible = true;
            }
            SpeedPowerUpTimer -= gameTime.ElapsedGameTime;
            if (SpeedPowerUpTimer < TimeSpan.Zero)
            {
                SpeedPowerUpTimer = TimeSpan.Zero;
                if (_speedCue != null)
                {
                    if (_speedCue.IsPlaying)
                        _speedCue.Stop(AudioStopOptions.Immediate);
                }
            }
            // Captured before the subtraction so the poof plays only on the frame stealth runs
            // out, not on every later frame while the timer sits at zero.
            bool hadStealth = HasStealthPowerUp;
            StealthPowerUpTimer -= gameTime.ElapsedGameTime;
            if (StealthPowerUpTimer < TimeSpan.Zero)
            {
                if (hadStealth)
                    PlayStealthEffect(AvatarPaintballGame.Instance._environment);
                StealthPowerUpTimer = TimeSpan.Zero;
                this.Visible = true;
            }
            else
            {
                this.Visible = false;
            }
            AccuracyPowerUpTimer -= gameTime.ElapsedGameTime;
            // Unlike the other timers this uses <=. While active, AccuracyMult is 1/2 = 0.5, and
            // it returns to 1 afterwards.
            if (AccuracyPowerUpTimer <= TimeSpan.Zero)
            {
                AccuracyPowerUpTimer = TimeSpan.Zero;
                AccuracyMult = 1;
                _accuracyIndicator.Visible = false;
                if (_accuracyCue != null)
                {
                    if (_accuracyCue.IsPlaying)
                        _accuracyCue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                AccuracyMult = 1 / (AccuracyPowerUpMultiplier);
                _accuracyIndicator.Visible = true;
            }


            // The speed trail and dust show only while moving with the speed power-up. The dust
            // position is reapplied every frame.
            for (int i = 0; i < _streakEmitters.Length; i++)
            {
                _streakEmitters[i].Emitting = IsMoving && HasSpeedPowerUp;
            }

            _dustEmitter.LocalPosition = new Vector3(0, 0.05f, 0);
            _dustEmitter.Emitting = IsMoving && HasSpeedPowerUp;

            UpdateCamera();
            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// A local player broadcasts each animation action it starts, so remote copies can play the
        /// same clip.
        /// </summary>
        protected override void OnActionStarted(State action)
        {
            if (IsLocal && action is PlayAnimationAction)
            {
                PlayAnimationAction a = (PlayAnimationAction)action;
                PlayAnimationMessage.Send((LocalNetworkGamer)_gamer, a.AnimationID);
            }
            base.OnActionStarted(action);
        }

        private void UpdateCamera()
        {
        }


        /// <summary>
        /// All three constructors differ only in how the base avatar is built, and all run Setup.
        /// </summary>
        public PlayerEntity(AvatarAnimationManager animManager, PlayerIndex index)
            : base(animManager, index)
        {
            Setup();
        }
        public PlayerEntity(AvatarAnimationManager animManager, AvatarDescription description)
            : base(animManager, description)
        {
            Setup();
        }
        public PlayerEntity(AvatarAnimationManager animManager)
            : base(animManager, false)
        {
            Setup();
        }
        /// <summary>
        /// Sets default stats, avatar lighting, child entities, the gun, emitters, collision flags,
        /// the HoldGun layer and the cameras. The gun must exist before ProcessInput or OnUpdate
        /// run.
        /// </summary>
        void Setup()
        {
            Stats.DateRecorded = DateTime.UtcNow;
            Stats.TimeOfPurchase = DateTime.MaxValue;

            Stats.LastGameTime = Stats.FirstPlayTime = DateTime.UtcNow;
            Stats.TimeInFull = Stats.TimeInTrial = Stats.TimeInMenu = TimeSpan.Zero;
            Stats.UnlockAll = false;

            AvatarRenderer.LightDirection = new Vector3(1, -1, 0);
            AvatarRenderer.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);
            AvatarRenderer.LightColor = new Vector3(1, 1, 0.9f);

            this.Children.Add(_accuracyIndicator);
            _accuracyIndicator.LocalScale = new Vector3(0.5f, 0.5f, 0.5f);
            _accuracyIndicator.LocalPosition = new Vector3(0, 1.8f, 0);

            this.Children.Add(_shieldBubble);
            SetGun();

            {
                // Parented to bones so the trails follow the animated body rather than the root.
                _streakEmitters[0] = _streakEffect.CreateEmitter(AvatarPaintballGame.Instance);
                this.GetAvatarPart(AvatarBone.Chest).Children.Add(_streakEmitters[0]);

                _streakEmitters[1] = _streakEffect.CreateEmitter(AvatarPaintballGame.Instance);
                this.GetAvatarPart(AvatarBone.Hip).Children.Add(_streakEmitters[1]);

                _streakEmitters[2] = _streakEffect.CreateEmitter(AvatarPaintballGame.Instance);
                this.GetAvatarPart(AvatarBone.Waist).Children.Add(_streakEmitters[2]);
            }
            _dustEmitter = _dustEffect.CreateEmitter(AvatarPaintballGame.Instance);
            this.Children.Add(_dustEmitter);
            _dustEmitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)Math.PI / 2f);

            _dustEmitter.LocalPosition = new Vector3(0, 0.05f, 0);
            // OnUpdate overrides this every frame, so dust shows only while the speed condition
            // holds.
            _dustEmitter.Emitting = true;

            this.Collider = true;
            this.Collidee = true;

            this.CurrentAnimations.Add(AnimationID.HoldGun);

            SetupCameras();
        }
        
        /// <summary>
        /// Every camera and its look-at target are children of the player, so they follow its
        /// position and yaw. The overhead camera reuses the third-person target. Its tiny Z offset
        /// and −Z up keep its view direction from being parallel to its up vector.
        /// </summary>
        void SetupCameras()
        {
            Entity target;
            _behindCamera = new LookAtCamera();
            this.Children.Add(_behindCamera);
            target = new Entity();
            target.LocalPosition = new Vector3(0f, 1.72f, 0f);
            this.Children.Add(target);
            _behindCamera.LookAtEntity = target;
            _behindCamera.LocalPosition = new Vector3(0, 2f, 2.25f);

            _3rdPersonCamera = new LookAtCamera();
            this.Children.Add(_3rdPersonCamera);
            target = new Entity();
            target.LocalPosition = new Vector3(0.72f, 1.72f, 0f);
            this.Children.Add(target);
            _3rdPersonCamera.LookAtEntity = target;
            _3rdPersonCamera.LocalPosition = new Vector3(1f, 2f, 1.5f);

            _overHeadCamera = new LookAtCamera();
            _overHeadCamera.LookAtEntity = target;
            _overHeadCamera.LocalPosition = new Vector3(0, 5, 0.001f);
            _overHeadCamera.Up = new Vector3(0, 0, -1);
            this.Children.Add(_overHeadCamera);

            _frontCamera = new LookAtCamera();
            _frontCamera.LocalPosition = new Vector3(0, 1.5f, -2f);
            target = new Entity();
            target.LocalPosition = new Vector3(0, 1.5f, 0f);
            this.Children.Add(target);
            _frontCamera.LookAtEntity = target;
            this.Children.Add(_frontCamera);

            // Third-person is the default view.
            _activeCamera = _3rdPersonCamera;
        }
        /// <summary>
        /// Flips between third-person and behind. Any other camera switches to third-person.
        /// </summary>
        public void ToggleViews()
        {
            if (_activeCamera == _3rdPersonCamera)
            {
                _activeCamera = _behindCamera;
            }
            else
            {
                _activeCamera = _3rdPersonCamera;
            }
        }
        /// <summary>
        /// Asynchronous callback from BeginGetProfile. Any failure is swallowed and Profile stays
        /// null.
        /// </summary>
        public void ProfileReceived(IAsyncResult result)
        {
            try
            {
                Profile = _gamer.EndGetProfile(result);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Must run before IsLocal, PlayerName or gun changes. It also records the gamertag in
        /// Stats and starts the profile request.
        /// </summary>
        public void Connect(NetworkGamer gamer, Color paintColor)
        {
            this._gamer = gamer;
            Stats.GamerTag = _gamer.Gamertag;
            _gamer.BeginGetProfile(ProfileReceived, null);
            this.PaintColor = paintColor;
        }

    }
}
