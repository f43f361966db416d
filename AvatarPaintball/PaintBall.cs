/*
 * A pooled paint ball that carries a trail emitter as a child and resolves its own hits. Create
 * hands out a detached ball from a static pool or makes a new one, and OnUpdate saves the previous
 * position so each frame has a movement segment. ResolveCollsions sweeps that segment against
 * shootable items, the ground, walls and other players, snaps the ball to the contact and passes
 * the hit and its plane to OnCollisionWith. That method ricochets off shielded players; otherwise
 * it spawns a splash, stops the ball and detaches it, which returns it to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Particles;
using DRANOVAN.XNA.Audio;
using DRANOVAN.XNA.Games.AvatarPaintBall.Effects;
using Microsoft.Xna.Framework.Audio;
using DRANOVAN.XNA.Drawing.Drawing2D;
using static System.Math;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class PaintBall : Entity
    {

        /// <summary>
        /// Shared by every ball; TrailEffect loads its texture through
        /// AvatarPaintballGame.Instance, so the game must exist before PaintBall is first used.
        /// </summary>
        static TrailEffect _trailEffect = new TrailEffect();
        static SplashEffect _spashEffect = new SplashEffect();

        /// <summary>
        /// Every ball ever created stays here, and Create treats one whose Parent is null as free.
        /// The list never shrinks.
        /// </summary>
        private static List<PaintBall> _garbage = new List<PaintBall>();

        /// <summary>
        /// True until the first OnUpdate or SetInitalPosition; until then _lastPosition is not a
        /// valid start point, so the sweep starts at the shooter.
        /// </summary>
        bool _firstUpdate = true;

        public AudioEmitter Emitter = new AudioEmitter();

        List<Polygon2D.IntersectionData> intersections = new List<Polygon2D.IntersectionData>();
        List<Polygon2D> colPolys = new List<Polygon2D>();

        protected override void OnUpdate(GameTime gameTime)
        {
            // Saved before base.OnUpdate so the segment from _lastPosition to LocalPosition covers
            // any movement the base update applies.
            _lastPosition = LocalPosition;
            base.OnUpdate(gameTime);
            _firstUpdate = false;
        }

        /// <summary>
        /// A ball counts as free only once detached, so the caller must add the returned ball to a
        /// parent before calling Create again, or the same instance comes back. Position and
        /// velocity are left to the caller.
        /// </summary>
        public static PaintBall Create(PlayerEntity shooter, Color color)
        {

            for (int i = 0; i < _garbage.Count; i++)
            {
                if (_garbage[i].Parent == null)
                {
                    PaintBall p = _garbage[i];
                    p._color = color;
                    p._shooter = shooter;
                    p._trailEmmiter.EntityColor = color;
                    p._trailEmmiter.Emitting = true;
                    p._trailEmmiter.Reset();
                    p._firstUpdate = true;
                    p._noCollideFrame = false;
                    return p;
                }
            }
            PaintBall newItem = new PaintBall(shooter, color);
            _garbage.Add(newItem);

            return newItem;

        }

        /// <summary>
        /// Clears _firstUpdate so the first sweep starts here instead of at the shooter, and moves
        /// the trail's start point too.
        /// </summary>
        public void SetInitalPosition(Vector3 position)
        {
            _lastPosition = position;
            _firstUpdate = false;
            _trailEmmiter.SetInitalPosition(position);
        }

        private PaintBall(PlayerEntity shooter, Color color)
        {
            this._color = color;
            this._trailEmmiter = _trailEffect.CreateEmitter(AvatarPaintballGame.Instance);
            this._trailEmmiter.EntityColor = color;
            this._trailEmmiter.Emitting = true;
            this.Children.Add(_trailEmmiter);
            this._shooter = shooter;
            Collider = true;
        }

        PlayerEntity _shooter;
        Color _color;
        /// <summary>
        /// Set after a ricochet so the next ResolveCollsions call is skipped, giving the reflected
        /// ball one frame to move clear.
        /// </summary>
        bool _noCollideFrame;

        ParticleEmitter _trailEmmiter;

        Vector3 _lastPosition;
        public override void OnCollisionWith(Entity e, Plane collsionPlane)
        {
            // A detached ball ignores further collisions, so it cannot splash twice.
            if (Parent != null)
            {
                bool ricochet = false;
                bool explode = true;
                if (e is PlayerEntity)
                {
                    if (e != _shooter)
                    {
                        PlayerEntity player = (PlayerEntity)e;
                        // The shield is checked first, so a shielded player deflects the ball
                        // whether active or not.
                        if (player.HasShieldPowerUp)
                        {
                            ricochet = true;
                        }
                        else if (player.IsActive)
                        {
                            // Only the shooter's own machine marks the hit, plays the sound and
                            // sends PlayerHitMessage, so the hit is reported once; other machines
                            // only show the splash.
                            if (_shooter.Gamer.IsLocal)
                            {
                                // An inactive player fails the branch above, so later balls splash
                                // on them without scoring.
                                player.IsActive = false;
                                SoundManager.Instance.PlayInstance("Cash");
                                Network.Messages.PlayerHitMessage.Send((LocalNetworkGamer)_shooter.Gamer, player.Gamer);
                            }
                        }
                    }
                }
                if (e is GameItemEntity)
                {
                    GameItemEntity item = (GameItemEntity)e;
                    // Every item reaching here is reported consumed; ResolveCollsions already
                    // limits item hits to active, shootable ones.
                    if (_shooter.Gamer.IsLocal)
                    {
                        Network.Messages.ItemConsumedMessage.Send((LocalNetworkGamer)_shooter.Gamer, item, true);
                    }
                }



                if (ricochet)
                {
                    // Velocity is mirrored about the plane normal: (3,0,0) against a wall with
                    // normal (-1,0,0) becomes (-3,0,0). The ball stays attached and keeps flying.
                    WorldVelocity = Vector3.Reflect(WorldVelocity, collsionPlane.Normal);
                    _noCollideFrame = true;
                    SoundManager.Instance.PlayInstance("Ricochet", AvatarPaintballGame.Instance.Listener, Emitter);
                }
                else if (explode)
                {
                    ParticleEmitter spashEmitter = _spashEffect.CreateEmitter(AvatarPaintballGame.Instance);
                    spashEmitter.EntityColor = _color;
                    spashEmitter.Reset();
                    spashEmitter.Emitting = true;

                    // The splash sits at the contact point and is aimed along the normalized
                    // bounce direction.
                    Vector3 motion = Vector3.Reflect(WorldVelocity, collsionPlane.Normal);
                    motion.Normalize();
                    Matrix matrix = Matrix.CreateWorld(WorldPosition, -motion, Vector3.Up);

                    spashEmitter.LocalToParent = matrix;
                    // Added to the ball's parent rather than the ball, so the splash keeps running
                    // after the ball is detached.
                    Parent.Children.Add(spashEmitter);

                    // The trail stays attached for reuse and only stops emitting; Create switches
                    // it back on.
                    this._trailEmmiter.Emitting = false;

                    // Disable
                    WorldVelocity = new Vector3(0);

                    // Heard only by the local player within 10 units (squared distance under 100),
                    // and only for balls someone else fired.
                    if (Vector3.DistanceSquared(AvatarPaintballGame.Instance._player.LocalPosition, LocalPosition) < 10 * 10 && _shooter != AvatarPaintballGame.Instance._player)
                    {
                        SoundManager.Instance.PlayInstance("Splat", AvatarPaintballGame.Instance.Listener, Emitter);
                    }
                    RemoveFromParent();
                }
            }
            base.OnCollisionWith(e, collsionPlane);
        }

        /// <summary>
        /// Builds a vertical plane from a line on the XZ ground plane using its start, its end and
        /// its end raised one unit; the line (0,0) to (2,0) gives the plane z = 0. The normal's
        /// sign follows the line's direction.
        /// </summary>
        public static Plane FromLine(LineF2D line)
        {
            return new Plane(
                new Vector3(line.Start.X, 0, line.Start.Y),
                new Vector3(line.End.X, 0, line.End.Y),
                new Vector3(line.End.X, 1, line.End.Y));
        }

        /// <summary>
        /// Each hit found overwrites position, plane and entity, so when several collidees match,
        /// the last one in the list is reported, and later tests use the already snapped position.
        /// OnCollisionWith runs at most once per call.
        /// </summary>
        public override void ResolveCollsions(List<Entity> collidees)
        {

            // One frame of immunity after a ricochet; clearing the flag lets the following frame
            // test normally.
            if (_noCollideFrame)
            {
                _noCollideFrame = false;
                return;
            }

            Entity collidedEntity = null;
            Plane newColPlane = default(Plane);
            for (int i = 0; i < collidees.Count; i++)
            {
                Entity entity = collidees[i];
                if (CollidesAgainist(entity))
                {
                    LineF2D line;
                    LineF3D movement;
                    // On the first update the segment starts at the shooter's ground position at
                    // the ball's height. Both segments share XZ endpoints, so a t found on line
                    // picks the matching point on movement.
                    if (_firstUpdate)
                    {
                        line = new LineF2D(new Vector2(_shooter.LocalPosition.X, _shooter.LocalPosition.Z), new Vector2(LocalPosition.X, LocalPosition.Z));
                        movement = new LineF3D(new Vector3(_shooter.LocalPosition.X, LocalPosition.Y, _shooter.LocalPosition.Z), LocalPosition);
                    }
                    else
                    {
                        line = new LineF2D(new Vector2(_lastPosition.X, _lastPosition.Z), new Vector2(LocalPosition.X, LocalPosition.Z));
                        movement = new LineF3D(_lastPosition, LocalPosition);
                    }

                    if (entity is GameItemEntity)
                    {
                        GameItemEntity item = (GameItemEntity)entity;
                        // Powerup.Shootable is false, so pickups are never hit here.
                        if (item.IsActive && item.Shootable)
                        {
                            // Balls at height 2 or above pass over items and players.
                            if (this.LocalPosition.Y < 2)
                            {
                                // An item is a circle of radius 0.5 on the ground; a segment that
                                // begins inside it is ignored.
                                Circle circle = new Circle(new Vector2(entity.LocalPosition.X, entity.LocalPosition.Z), 0.5f);
                                if (!circle.Contains(new Vector2(_lastPosition.X, _lastPosition.Z)))
                                {
                                    float intersectT, intersectF;

                                    if (line.Intersects(circle, out intersectT, out intersectF))
                                    {
                                        float t;
                                        // When the second parameter is non-negative the smaller is
                                        // used, so T = 0.6 and F = 0.3 give 0.3; otherwise T alone
                                        // is used.
                                        if (intersectF >= 0)
                                        {
                                            t = Min(intersectT, intersectF);
                                        }
                                        else
                                        {
                                            t = intersectT;
                                        }
                                        collidedEntity = item;
                                        LocalPosition = movement.GetValue(t);
                                        Vector3 circlePositon = new Vector3(item.LocalPosition.X, 0, item.LocalPosition.Z);
                                        Vector3 myPosition = new Vector3(LocalPosition.X, 0, LocalPosition.Z);
                                        Vector3 toCircle = circlePositon - myPosition;
                                        // A quarter turn about Y, (x,0,z) to (-z,0,x), gives the
                                        // tangent; with a point straight above, the plane is
                                        // vertical and tangent to the circle. A centre along +X
                                        // gives a tangent along +Z.
                                        toCircle = new Vector3(-toCircle.Z, 0, toCircle.X);
                                        newColPlane = new Plane(LocalPosition, new Vector3(LocalPosition.X, 1000, LocalPosition.Z), LocalPosition + toCircle);
                                        collidedEntity = item;
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    if (entity is Environment)
                    {
                        Environment environment = (Environment)entity;

                        // Check Ground
                        Plane plane = PlaneTools.Create(Vector3.Zero, Vector3.Up);
                        float groundT;
                        bool hit;
                        // The ground is the y = 0 plane; it counts as hit when the segment crosses
                        // it or the ball is already below it.
                        if (movement.Intersect(plane, out groundT, out hit) || LocalPosition.Y < 0)
                        {
                            LocalPosition = movement.GetValue(groundT);
                            newColPlane = plane;
                            collidedEntity = entity;
                        }
                        else
                        {
                            RectangleF lineBoundingBox = line.BoundingBox;

                            Polygon2D colHull = environment.CollsionHull;

                            // A segment ending outside the hull's bounding box means the ball left
                            // the level; it is snapped to the end and reported with a default
                            // plane, so OnCollisionWith removes it.
                            if (!colHull.BoundingBox.Contains(line.End))
                            {
                                LocalPosition = movement.End;
                                newColPlane = default(Plane);
                                collidedEntity = entity;
                            }
                            else
                            {
                                // Polygons whose bounds meet the segment's box come from
                                // ShootHitCollsion, and the crossing with the smallest TargetT
                                // wins: crossings at 0.7 and 0.4 keep 0.4, the one nearest the
                                // start.
                                Polygon2D.IntersectionData closestIntersection = new Polygon2D.IntersectionData();
                                closestIntersection.TargetT = float.MaxValue;
                                colPolys.Clear();
                                environment.ShootHitCollsion.GetIntersectingPolys(lineBoundingBox, colPolys);
                                bool changed = false;
                                for (int j = 0; j < colPolys.Count; j++)
                                {
                                    Polygon2D poly = colPolys[j];
                                    intersections.Clear();
                                    poly.ParametricIntersections(line, intersections);
                                    if (intersections.Count > 0)
                                    {
                                        for (int k = 0; k < intersections.Count; k++)
                                        {
                                            if (intersections[k].TargetT < closestIntersection.TargetT)
                                            {
                                                changed = true;
                                                closestIntersection = intersections[k];
                                                collidedEntity = entity;
                                            }
                                        }
                                    }
                                }
                                if (changed)
                                {
                                    LocalPosition = movement.GetValue(closestIntersection.TargetT);
                                    newColPlane = FromLine(closestIntersection.Line);
                                    collidedEntity = entity;
                                }

                            }
                        }
                    }
                    else if (entity is PlayerEntity)
                    {
                        if (entity != _shooter)
                        {
                            // Players cannot be hit on a ball's first update, and their circle is
                            // 0.25, half the item radius.
                            if (!_firstUpdate && this.LocalPosition.Y < 2)
                            {
                                Circle circle = new Circle(new Vector2(entity.LocalPosition.X, entity.LocalPosition.Z), 0.25f);
                                if (!circle.Contains(new Vector2(_lastPosition.X, _lastPosition.Z)))
                                {
                                    float intersectT, intersectF;

                                    if (line.Intersects(circle, out intersectT, out intersectF))
                                    {
                                        float t;
                                        if (intersectF >= 0)
                                        {
                                            t = Min(intersectT, intersectF);
                                        }
                                        else
                                        {
                                            t = intersectT;
                                        }

                                        // A contact at the very start of the segment records no
                                        // hit.
                                        if (t == 0)
                                        {
                                            newColPlane = default(Plane);
                                        }
                                        else
                                        {
                                            collidedEntity = entity;
                                            LocalPosition = movement.GetValue(t);
                                            Vector3 circlePositon = new Vector3(entity.LocalPosition.X, 0, entity.LocalPosition.Z);
                                            Vector3 myPosition = new Vector3(LocalPosition.X, 0, LocalPosition.Z);
                                            Vector3 toCircle = circlePositon - myPosition;
                                            toCircle = new Vector3(-toCircle.Z, 0, toCircle.X);
                                            newColPlane = new Plane(LocalPosition, new Vector3(LocalPosition.X, 1000, LocalPosition.Z), LocalPosition + toCircle);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }


            if (collidedEntity != null)
            {
                OnCollisionWith(collidedEntity, newColPlane);
            }

        }

    }
}
