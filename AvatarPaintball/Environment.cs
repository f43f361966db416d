/*
 * Builds and runs the play area. The constructor adds sky, ground and alpha-ground models, then
 * flattens a collision model into 2D outlines on the X–Z plane: one boundary hull, shoot-through
 * obstacles and shoot-hit obstacles, kept in two collision maps. Spawn checks reject points
 * outside the hull, or inside or within 0.25 units of any outline. Each update sends an
 * item-consumed message when the local player touches an eligible item; ConsumeItem then applies
 * and removes that item. Afterwards one shadow from a reused pool is placed under each player and
 * item among this entity's and its parent's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages;


namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class Environment : Entity
    {

        #region Data
        /// <summary>
        /// Height given to every point from GetRandomSpawnPoint.
        /// </summary>
        public const float GroundLevel = 0.07f;

        /// <summary>
        /// Map boundary: the first mesh whose name starts with Hull; null until BuildCollisionData
        /// finds one.
        /// </summary>
        private Polygon2D _hull;
        /// <summary>
        /// Live items keyed by id; ConsumeItem removes entries, so each id takes effect at most
        /// once.
        /// </summary>
        public Dictionary<int, GameItemEntity> _gameItems = new Dictionary<int, GameItemEntity>();
        //Collsion tests Shoot Throuh and Hit
        public CollsionMap ShootThroughCollsion;
        /// <summary>
        /// Built from meshes named with the ST_ prefix and from all other non-hull meshes
        /// respectively.
        /// </summary>
        public CollsionMap ShootHitCollsion;
        #endregion

        #region Public Interface
        public Polygon2D CollsionHull
        {
            get { return _hull; }
        }

        #region Spawning
        /// <summary>
        /// Returns false if the point lies inside any polygon or within 0.25 units of its edge; an
        /// empty list gives true.
        /// </summary>
        bool SpawnPointHelper(IList<Polygon2D> polys, Vector2 v2)
        {
            for(int x = 0; x < polys.Count; x++)
            {
                Polygon2D p = polys[x];
                if(p.Contains(v2))
                {
                    return false;
                }

                Vector2 v = p.ShortestVectorTo(v2);
                float l = v.LengthSquared();
                // 0.0625 is 0.25 squared, so no square root is needed; a point 0.2 away gives 0.04
                // and is rejected.
                if(l < 0.0625f)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Is this an eligble spawn point for the player
        /// </summary>
        /// <param name="location">spawn location to test</param>
        /// <returns></returns>
        public bool ValidSpawnPoint(Vector3 location)
        {
            // Height is dropped; the check works on X and Z only.
            Vector2 point = new Vector2(location.X, location.Z);

            //check to see that the point is on the map
            Polygon2D p = this.CollsionHull;
            if(!p.Contains(point))
            {
                return false;
            }

            // Inside the hull but within 0.25 units of its boundary is also rejected.
            Vector2 v = p.ShortestVectorTo(point);
            float l = v.LengthSquared();
            if (l < 0.0625f)
            {
                return false;
            }

            // Needs both collision maps, which BuildCollisionData creates from the constructor.
            return SpawnPointHelper(ShootThroughCollsion.CollsionPolygons, point) &&
                   SpawnPointHelper(ShootHitCollsion.CollsionPolygons, point);
        }
        #endregion

        //Consumes an item removing it from the game state
        //Ensures item is consumed once
        public GameItemEntity ConsumeItem(int id, PlayerEntity player)
        {
            GameItemEntity item = null;
            // An unknown id leaves item null, so a repeated call for the same id does nothing and
            // returns null.
            if(_gameItems.TryGetValue(id, out item))
            {
                // A null player removes the item with no effect, passes false to Die and shows no
                // sparkle.
                if(player != null)
                {
                    item.ApplyEffect(player);
                }
                _gameItems.Remove(id);
                item.Die(player != null);
                if(player != null)
                {
                    // Every sparkle comes from the single static effect; the emitter becomes a
                    // child at the item's position, rotated -90° about X.
                    var emitter = _sparkleBurstEffect.CreateEmitter(AvatarPaintballGame.Instance);
                    this.Children.Add(emitter);
                    emitter.Emitting = true;
                    emitter.LocalPosition = item.LocalPosition;
                    emitter.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(-Math.PI/2));
                }
            }

            return item;
        }

        /// <summary>
        /// Shadows are handed out in child order, reusing pooled ones, adding new ones as needed
        /// and hiding leftovers; the pool never shrinks.
        /// </summary>
        public void PositionShadows()
        {
            int nextShadow = 0;

            // New shadows join Children during this loop, but they are neither players nor items,
            // so the loop passes over them.
            for (int x = 0; x < this.Children.Count; x++)
            {
                Entity e = Children[x];
                if((e is PlayerEntity) || (e is GameItemEntity))
                {
                    ShadowEntity shadow;

                    //Grow the shadow list if necesssary
                    if(_shadows.Count <= nextShadow)
                    {
                        shadow = new ShadowEntity();
                        shadow.AlphaSort = true;
                        this.Children.Add(shadow);
                        _shadows.Add(shadow);
                    }
                    else
                    {
                        shadow = _shadows[nextShadow];
                    }

                    nextShadow++;
                    shadow.Visible = true;
                    // Shadow sits under the entity's X and Z at a fixed height of 0.1.
                    shadow.LocalPosition = new Vector3(e.LocalPosition.X, 0.1f, e.LocalPosition.Z);
                }
            }

            // The environment must have a parent by the time this runs, since the parent's
            // children are read next.
            Entity root = this.Parent;

            // nextShadow carries over, so these entities take the shadows after those used by the
            // environment's own children.
            for (int x = 0; x < root.Children.Count; x++)
            {
                Entity e = root.Children[x];
                if ((e is PlayerEntity) || (e is GameItemEntity))
                {
                    ShadowEntity shadow;

                    //Grow the shadow list if necesssary
                    if (_shadows.Count <= nextShadow)
                    {
                        shadow = new ShadowEntity();
                        shadow.AlphaSort = true;
                        this.Children.Add(shadow);
                        _shadows.Add(shadow);
                    }
                    else
                    {
                        shadow = _shadows[nextShadow];
                    }

                    nextShadow++;
                    shadow.Visible = true;
                    shadow.LocalPosition = new Vector3(e.LocalPosition.X, 0.1f, e.LocalPosition.Z);
                }
            }

            //Hide extra shadows
            while(nextShadow < _shadows.Count)
            {
                // With 5 pooled shadows and 3 entities, shadows 3 and 4 are hidden.
                _shadows[nextShadow++].Visible = false;
            }
        }

        private static DRANOVAN.XNA.Games.AvatarPaintBall.Effects.SparkleBurstEffect _sparkleBurstEffect = new Effects.SparkleBurstEffect();
        protected override void OnUpdate(GameTime gameTime)
        {
            // Only the local player is tested for pickups here.
            var player = AvatarPaintballGame.Instance._player;
            if(player.IsActive)
            {
                var ppos = player.WorldPosition;
                foreach (KeyValuePair<int, GameItemEntity> entry in _gameItems)
                {
                    GameItemEntity item = entry.Value;
                    if(item.Eligible(player) && item.IsActive && item.Touchable)
                    {
                        var ipos = item.WorldPosition;
                        // Only the item's height is zeroed before the distance is taken.
                        ipos.Y = 0;
                        float dist = Vector3.DistanceSquared(ipos, ppos);
                        // Squared comparison; with RadiusSquared 1 the player must be within 1
                        // unit.
                        if( dist < item.RadiusSquared )
                        {
                            // A full-only item in trial mode shows a buy prompt and is not
                            // consumed.
                            if (item.FullOnly && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                            {
                                AvatarPaintballGame.Instance._gameUI.ShowBuyMessage();
                                AvatarPaintballGame.Instance._gameUI.ShowScreenMessage("Powerups available in full mode only");
                            }
                            else
                            {

                                if (item is Powerups.Powerup)
                                {
                                    var p = (Powerups.Powerup)item;
                                    AvatarPaintballGame.Instance._gameUI.ShowScreenMessage(p.UIMessage);
                                }
                                // Nothing is removed here, so _gameItems stays unchanged while it
                                // is being enumerated.
                                ItemConsumedMessage.Send((Microsoft.Xna.Framework.Net.LocalNetworkGamer)player.Gamer, item, true);
                            }
                        }
                    }
                }
            }
            base.OnUpdate(gameTime);
            // Shadows are placed after the base update so they use positions set during it.
            PositionShadows();
        }

        /// <summary>
        /// Draws uniform points in the hull's bounding box until one passes ValidSpawnPoint, with
        /// no cap on attempts; with no hull it returns the origin.
        /// </summary>
        public Vector3 GetRandomSpawnPoint(Random rand)
        {
            if (_hull == null)
            {
                return new Vector3(0, 0, 0);
            }

            RectangleF bounds = _hull.BoundingBox; //Environment boundry

            Vector3 spawn = new Vector3(0, 0, 0);
            do
            {
                // With bounds X = -10, Width = 20 and NextDouble 0.25, x = 0.25 × 20 − 10 = -5;
                // the box's Y and Height span Z.
                float x = (float)(bounds.Width * rand.NextDouble() + bounds.X);
                float z = (float)(bounds.Height * rand.NextDouble() + bounds.Y);
                spawn = new Vector3(x, GroundLevel, z);
            } while (!ValidSpawnPoint(spawn));

            return spawn;
        }
        #endregion

        #region Setup

        //shadows
        public List<ShadowEntity> _shadows = new List<ShadowEntity>();

        public Environment(Model sky, Model envModel, Model envAlpha, Model collsionModel)
        {

            Ground g = new Ground(envModel);
            GroundAlpha ga = new GroundAlpha(envAlpha);
            ModelEntity meSky = new ModelEntity(sky);
            this.Children.Add(meSky);
            this.Children.Add(g);
            this.Children.Add(ga);

            // Sky turned -90° about the vertical axis.
            meSky.LocalRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)(-Math.PI / 2));

            //need to build hit tests for the geometry
            BuildCollisionData(collsionModel);

            //this model takes part in collsion
            this.Collidee = true;
        }


        //reconstruct 3d model as 2d polygons for fast collsion tests
        public void BuildCollisionData(Model collsionModel)
        {
            List<Polygon2D> shootThroughPolys = new List<Polygon2D>();
            List<Polygon2D> shootHitPolys = new List<Polygon2D>();
            // Cleared so a rebuild again takes the first Hull mesh as the boundary.
            _hull = null;
            // Absolute bone transforms place each mesh in model space before extraction.
            Matrix[] xforms = new Matrix[collsionModel.Bones.Count];
            collsionModel.CopyAbsoluteBoneTransformsTo(xforms);
            for (int x = 0; x < collsionModel.Meshes.Count; x++)
            {
                ModelMesh mesh = collsionModel.Meshes[x];
                List<Vector3> vertecies = new List<Vector3>();
                List<TriangleVertexIndices> triangles = new List<TriangleVertexIndices>();
                DrawingTools.ExtractModelMeshData(mesh,
                                                  ref xforms[mesh.ParentBone.Index],
                                                  vertecies,
                                                  triangles,
                                                  true);

                List<TriangleVertexIndices> boundingTriangles = new List<TriangleVertexIndices>();

                for (int y = 0; y < vertecies.Count; y++)
                {
                    Vector3 v = vertecies[y];
                    // Heights within 0.01 of zero snap to exactly 0 so the exact equality tests
                    // below find ground-level edges.
                    if (Math.Abs(v.Y) < 0.01f)
                    {
                        v.Y = 0.0f;
                        vertecies[y] = v;
                    }
                }

                for (int y = 0; y < triangles.Count; y++)
                {
                    TriangleVertexIndices t = triangles[y];

                    Vector3 A = vertecies[t.A];
                    Vector3 B = vertecies[t.B];
                    Vector3 C = vertecies[t.C];
                    // Each triangle side with both ends at ground level becomes an edge, stored
                    // with -1 in place of a third vertex.
                    if (A.Y == 0.0f && B.Y == 0.0f)
                    {
                        boundingTriangles.Add(new TriangleVertexIndices(t.A, t.B, -1));
                    }
                    if (B.Y == 0.0f && C.Y == 0.0f)
                    {
                        boundingTriangles.Add(new TriangleVertexIndices(t.B, t.C, -1));
                    }
                    if (C.Y == 0.0f && A.Y == 0.0f)
                    {
                        boundingTriangles.Add(new TriangleVertexIndices(t.C, t.A, -1));
                    }
                }

                // At least three edges are needed to close an outline.
                if (boundingTriangles.Count <= 2)
                {
                    throw new Exception("Degenerate Geometry");
                }

                List<Vector2> hullVerts = new List<Vector2>();
                // The outline walks from the first edge's A to B, then keeps adding the far end of
                // any unused edge that touches the current end until it returns to the start.
                Vector3 origin = vertecies[boundingTriangles[0].A];
                Vector3 end = vertecies[boundingTriangles[0].B];
                hullVerts.Add(new Vector2(origin.X, origin.Z));
                hullVerts.Add(new Vector2(end.X, end.Z));
                bool[] used = new bool[boundingTriangles.Count];
                for(int y = 1; y < boundingTriangles.Count; y ++)
                {
                    used[y] = false;
                }
                used[0] = true;
                // Positions are compared rather than indices, so separate vertices at the same
                // spot join; the start point is added again at the end, so a square gives 5
                // points.
                while (end != origin)
                {
                    // A pass can chain several edges, since matching continues after each hit.
                    for (int z = 1; z < boundingTriangles.Count; z++)
                    {
                        TriangleVertexIndices t = boundingTriangles[z];
                        if (!used[z])
                        {

                            Vector3 A = vertecies[t.A];
                            Vector3 B = vertecies[t.B];

                            if ((A) == end)
                            {
                                end = vertecies[t.B];
                                hullVerts.Add(new Vector2(end.X, end.Z));
                                used[z] = true;
                            }
                            else if ((B) == end)
                            {
                                end = vertecies[t.A];
                                hullVerts.Add(new Vector2(end.X, end.Z));
                                used[z] = true;
                            }
                        }
                    }
                }
                Polygon2D hull = new Polygon2D(hullVerts);
                // Prefixes are matched ignoring case; a second Hull-named mesh is treated as an
                // obstacle.
                if(_hull == null && mesh.Name.StartsWith("Hull", StringComparison.CurrentCultureIgnoreCase))
                {
                    _hull = hull;
                }
                else if (mesh.Name.StartsWith("ST_", StringComparison.CurrentCultureIgnoreCase))
                {
                    shootThroughPolys.Add(hull);
                }
                else
                {
                    shootHitPolys.Add(hull);
                }
            }

            //Construct the collsion maps
            ShootThroughCollsion = new CollsionMap(_hull.BoundingBox, 7, shootThroughPolys);
            // Both maps span the hull's bounding box with the argument 7, so the model must
            // contain a Hull-named mesh.
            ShootHitCollsion = new CollsionMap(_hull.BoundingBox, 7, shootHitPolys);
        }

        #endregion
    }
}
