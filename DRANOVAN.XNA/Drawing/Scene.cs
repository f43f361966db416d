/*
 * Drives a whole entity tree from its root. Update moves every entity first and then gathers the
 * colliders and collidees for collision resolution. Draw gathers the visible entities and, from
 * the active camera, draws them in passes: opaque ones in tree order with depth writes,
 * alpha-sorted ones back to front without depth writes, and particle emitters last as sprites. The
 * gathering lists are fields reused across frames and cleared before each use.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing.Particles;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// The root entity of a scene graph: updates the tree, resolves collisions and draws it.
    /// </summary>
    public class Scene : Entity
    {
        #region Data
        private readonly List<Entity> _colliders = new List<Entity>();
        private readonly List<Entity> _collidees = new List<Entity>();
        private readonly List<Entity> _opaque = new List<Entity>();
        private readonly List<Entity> _transparent = new List<Entity>();
        private readonly List<ParticleEmitter> _emitters = new List<ParticleEmitter>();
        private SpriteBatch _spriteBatch;
        #endregion

        public Scene()
        {
            Gravity = new Vector3(0, -9.8f, 0);
        }

        public PerspectiveCamera ActiveCamera { get; set; }

        public Vector3 Gravity { get; private set; }

        #region Update
        /// <summary>
        /// Updates the whole tree, then lets every collider resolve its collisions.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Moves the tree before collision, so collisions are tested against this frame's
            // positions.
            OnUpdate(gameTime);

            _colliders.Clear();
            _collidees.Clear();
            // Depth-first from the children, so the scene itself is never listed; one entity can
            // sit in both lists.
            GatherCollision(this);
            for (int i = 0; i < _colliders.Count; i++)
            {
                Entity collider = _colliders[i];
                // Skips a collider that an earlier collision response in this loop detached from
                // this scene.
                if (collider.Scene == this)
                {
                    collider.ResolveCollsions(_collidees);
                }
            }
        }

        private void GatherCollision(Entity entity)
        {
            IList<Entity> children = entity.Children;
            for (int i = 0; i < children.Count; i++)
            {
                Entity child = children[i];
                if (child.Collider)
                {
                    _colliders.Add(child);
                }
                if (child.Collidee)
                {
                    _collidees.Add(child);
                }
                GatherCollision(child);
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the visible entities from the active camera: opaque ones in tree order, then the
        /// alpha-sorted ones back to front, then the particles as camera-facing sprites.
        /// Clears depth only.
        /// </summary>
        public void Draw(GraphicsDevice device, GameTime gameTime)
        {
            PerspectiveCamera camera = ActiveCamera;
            if (camera == null)
            {
                return;
            }

            Viewport viewport = device.Viewport;
            Matrix view = camera.View;
            Matrix projection = camera.GetProjection(viewport.AspectRatio);
            // Inverting the view recovers the camera's world position and up vector, which also
            // holds for a look-at camera whose view is not the inverse of its own transform.
            Matrix cameraWorld = Matrix.Invert(view);
            Vector3 eye = cameraWorld.Translation;

            // Clears depth only; colour is left as whatever was drawn before.
            device.Clear(ClearOptions.DepthBuffer, Color.TransparentBlack, 1f, 0);

            _opaque.Clear();
            _transparent.Clear();
            _emitters.Clear();
            GatherVisible(this);

            for (int i = 0; i < _opaque.Count; i++)
            {
                // Set again before each entity, since an entity's Draw may change render states.
                SetRenderState(device, false);
                _opaque[i].Draw(device, gameTime, view, projection);
            }

            _transparent.Sort(delegate(Entity a, Entity b)
            {
                // Compares b against a to sort by descending squared distance: with the eye at the
                // origin, an entity 5 units away draws before one 2 units away.
                return Vector3.DistanceSquared(eye, b.WorldPosition).CompareTo(Vector3.DistanceSquared(eye, a.WorldPosition));
            });
            for (int i = 0; i < _transparent.Count; i++)
            {
                SetRenderState(device, true);
                _transparent[i].Draw(device, gameTime, view, projection);
            }

            if (_emitters.Count > 0)
            {
                // Created on the first frame with emitters and kept for later frames.
                if (_spriteBatch == null)
                {
                    _spriteBatch = new SpriteBatch(device);
                }
                for (int i = 0; i < _emitters.Count; i++)
                {
                    _emitters[i].DrawParticles(_spriteBatch, viewport, view, projection, cameraWorld.Up);
                }
            }
            // Puts back the opaque state after the sprite batches changed it.
            SetRenderState(device, false);
        }

        private void GatherVisible(Entity entity)
        {
            IList<Entity> children = entity.Children;
            for (int i = 0; i < children.Count; i++)
            {
                Entity child = children[i];
                // An invisible entity hides its whole subtree, emitters included.
                if (!child.Visible)
                {
                    continue;
                }
                if (child.AlphaSort)
                {
                    _transparent.Add(child);
                }
                else
                {
                    _opaque.Add(child);
                }
                // An emitter also lands in the opaque or transparent list, where its inherited
                // Draw does nothing; its particles are drawn from the emitter list.
                ParticleEmitter emitter = child as ParticleEmitter;
                if (emitter != null)
                {
                    _emitters.Add(emitter);
                }
                GatherVisible(child);
            }
        }

        private static void SetRenderState(GraphicsDevice device, bool alphaPass)
        {
            RenderState renderState = device.RenderState;
            renderState.DepthBufferEnable = true;
            // The alpha pass tests depth but does not write it, so transparent entities do not
            // hide others drawn behind them later.
            renderState.DepthBufferWriteEnable = !alphaPass;
            renderState.CullMode = CullMode.CullCounterClockwiseFace;
            renderState.AlphaBlendEnable = alphaPass;
            renderState.AlphaTestEnable = false;
            renderState.SourceBlend = Blend.SourceAlpha;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        #endregion
    }
}
