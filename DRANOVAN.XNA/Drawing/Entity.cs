/*
 * Builds a scene graph of entities, each holding a scale, rotation and position relative to its
 * parent, plus a velocity, an acceleration and a queue of actions. Attaching and detaching go
 * through the Children list, whose overrides keep each child's Parent in step and take a child out
 * of any former parent first. World transforms are rebuilt on every read by walking up the parent
 * chain, so a change to any ancestor shows at once. Each update starts at most one queued action,
 * ticks the current one, applies acceleration and velocity to the local position, then recurses
 * into the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// A node of the scene graph: a transform, a motion, an action queue and children.
    /// </summary>
    public class Entity
    {
        #region Child collection
        /// <summary>
        /// Keeps Parent in step with membership: every insert, remove, replace and clear goes
        /// through these overrides, and SetParent is called from nowhere else, so an entity sits in
        /// at most one parent's list.
        /// </summary>
        private class ChildCollection : Collection<Entity>
        {
            private readonly Entity _owner;

            public ChildCollection(Entity owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, Entity item)
            {
                // A child coming from another parent, or from this same list, is first taken out
                // of its old list; that fires OnParentChanged with a null new parent before the
                // second call below. If it came out of this list, Count has dropped by one, so the
                // index is clamped: moving the only child to index 1 puts it at index 0.
                if (item.Parent != null)
                {
                    item.Parent.Children.Remove(item);
                    index = Math.Min(index, Count);
                }
                base.InsertItem(index, item);
                item.SetParent(_owner);
            }

            protected override void RemoveItem(int index)
            {
                // The item is read before removal, and its parent is cleared only after the list
                // no longer holds it.
                Entity item = this[index];
                base.RemoveItem(index);
                item.SetParent(null);
            }

            protected override void SetItem(int index, Entity item)
            {
                // Replacing goes through remove and then insert, so the outgoing entity loses its
                // parent and the incoming one leaves any previous parent before joining.
                RemoveItem(index);
                InsertItem(index, item);
            }

            protected override void ClearItems()
            {
                // Copies the children first because base.ClearItems empties the list; the list is
                // already empty when each child's parent is cleared.
                Entity[] items = new Entity[Count];
                CopyTo(items, 0);
                base.ClearItems();
                foreach (Entity item in items)
                {
                    item.SetParent(null);
                }
            }
        }
        #endregion

        #region Data
        private readonly ChildCollection _children;
        /// <summary>
        /// Actions wait here in order; RunActions takes the next one only when no action is
        /// current.
        /// </summary>
        private readonly Queue<State> _actionQueue = new Queue<State>();
        private State _currentAction;
        private Entity _parent;
        #endregion

        public Entity()
        {
            _children = new ChildCollection(this);
            Visible = true;
            LocalRotation = Quaternion.Identity;
            LocalScale = Vector3.One;
        }

        #region Properties
        public string Name { get; set; }

        public Entity Parent
        {
            get { return _parent; }
        }

        public IList<Entity> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The root scene this entity belongs to, or null when it is not attached to one.
        /// </summary>
        public Scene Scene
        {
            get
            {
                // Walks up to the topmost ancestor; the result is null when that ancestor, or the
                // entity itself when it has no parent, is not a Scene.
                Entity e = this;
                while (e._parent != null)
                {
                    e = e._parent;
                }
                return e as Scene;
            }
        }

        /// <summary>
        /// Hides the entity and its subtree when drawing; it still updates.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Drawn after the opaque entities, back to front.
        /// </summary>
        public bool AlphaSort { get; set; }

        public bool Collider { get; set; }

        public bool Collidee { get; set; }
        #endregion

        #region Transforms
        public Vector3 LocalPosition { get; set; }

        public Quaternion LocalRotation { get; set; }

        public Vector3 LocalScale { get; set; }

        /// <summary>
        /// Velocity in the entity's own rotated frame.
        /// </summary>
        public Vector3 LocalVelocity { get; set; }

        /// <summary>
        /// World-space acceleration added to the world velocity on every update.
        /// </summary>
        public Vector3 WorldAcceleration { get; set; }

        public Matrix LocalToParent
        {
            get
            {
                // Scale first, then rotate, then translate, since XNA row vectors multiply left to
                // right: with scale 2, identity rotation and position (1,0,0), the local point
                // (1,0,0) becomes (2,0,0) and then (3,0,0).
                return Matrix.CreateScale(LocalScale) *
                       Matrix.CreateFromQuaternion(LocalRotation) *
                       Matrix.CreateTranslation(LocalPosition);
            }
            set
            {
                Vector3 scale, translation;
                Quaternion rotation;
                // Stores the matrix as its three parts; the getter rebuilds it from them on each
                // read.
                value.Decompose(out scale, out rotation, out translation);
                LocalScale = scale;
                LocalRotation = rotation;
                LocalPosition = translation;
            }
        }

        public Matrix LocalToWorld
        {
            get
            {
                Matrix local = LocalToParent;
                // The parent's world transform applies after the local one; each read recurses to
                // the root, so the cost grows with the depth of the tree.
                return _parent == null ? local : local * _parent.LocalToWorld;
            }
        }

        public Matrix WorldToLocal
        {
            get { return Matrix.Invert(LocalToWorld); }
        }

        public Vector3 WorldPosition
        {
            get { return LocalToWorld.Translation; }
        }

        /// <summary>
        /// The rotation part of LocalToWorld, without scale.
        /// </summary>
        internal Matrix WorldRotation
        {
            get
            {
                Matrix local = Matrix.CreateFromQuaternion(LocalRotation);
                // Composes only rotations up the chain, so ancestor scale does not stretch
                // velocities converted with it.
                return _parent == null ? local : local * _parent.WorldRotation;
            }
        }

        public Vector3 WorldVelocity
        {
            get { return Vector3.TransformNormal(LocalVelocity, WorldRotation); }
            // Inverts the world rotation to turn a world-space velocity back into the local frame
            // that the entity stores.
            set { LocalVelocity = Vector3.TransformNormal(value, Matrix.Invert(WorldRotation)); }
        }
        #endregion

        #region Hierarchy
        public void RemoveFromParent()
        {
            if (_parent != null)
            {
                _parent.Children.Remove(this);
            }
        }

        private void SetParent(Entity parent)
        {
            Entity oldParent = _parent;
            _parent = parent;
            OnParentChanged(oldParent, parent);
        }

        protected virtual void OnParentChanged(Entity oldParent, Entity newParent)
        {
        }
        #endregion

        #region Actions
        public Queue<State> ActionQueue
        {
            get { return _actionQueue; }
        }

        /// <summary>
        /// Drops the queued and the current actions without calling them.
        /// </summary>
        public void ResetActions()
        {
            _actionQueue.Clear();
            _currentAction = null;
        }

        protected virtual void OnActionStarted(State action)
        {
        }

        private void RunActions(GameTime gameTime)
        {
            // At most one action starts per update, and it is ticked in that same update.
            if (_currentAction == null && _actionQueue.Count > 0)
            {
                State next = _actionQueue.Dequeue();
                _currentAction = next;
                next.Start(this);
                OnActionStarted(next);
            }

            State action = _currentAction;
            if (action != null)
            {
                action.Tick(DRANOVANGame.Current, this, gameTime);
                // Compares against the action that just ran, so the slot is cleared only for that
                // action and not for whatever is current after Tick.
                if (action.Complete && _currentAction == action)
                {
                    _currentAction = null;
                }
            }
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Runs the action queue, moves the entity, then updates the children.
        /// </summary>
        protected virtual void OnUpdate(GameTime gameTime)
        {
            RunActions(gameTime);

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Acceleration goes through the WorldVelocity setter, which converts the new world
            // velocity back into the local frame.
            if (WorldAcceleration != Vector3.Zero)
            {
                WorldVelocity += WorldAcceleration * dt;
            }
            if (LocalVelocity != Vector3.Zero)
            {
                // Velocity is rotated by the entity's own rotation into the parent frame:
                // LocalVelocity (0,0,-1) with a 90° turn about Y and dt 0.5 moves the position by
                // (-0.5,0,0).
                LocalPosition += Vector3.Transform(LocalVelocity, LocalRotation) * dt;
            }

            if (_children.Count > 0)
            {
                // Iterates over a copy because a child's update may detach it or its siblings (an
                // emitter removes itself when done); the parent check skips children detached
                // earlier in this pass.
                Entity[] children = new Entity[_children.Count];
                _children.CopyTo(children, 0);
                foreach (Entity child in children)
                {
                    if (child._parent == this)
                    {
                        child.OnUpdate(gameTime);
                    }
                }
            }
        }

        public virtual void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
        }
        #endregion

        #region Collision
        protected bool CollidesAgainist(Entity entity)
        {
            // Excludes self-collision and any target not flagged as Collidee.
            return entity != this && entity.Collidee;
        }

        public virtual bool ResolveCollsion(Entity e, out Plane collsionPlane)
        {
            // The base class never reports a contact; a subclass overrides this to test against e
            // and supply the plane.
            collsionPlane = default(Plane);
            return false;
        }

        public virtual void ResolveCollsions(List<Entity> collidees)
        {
            // Walks the shared list built by Scene.Update; only targets that pass both the flag
            // test and the override's test reach OnCollisionWith.
            for (int i = 0; i < collidees.Count; i++)
            {
                Entity e = collidees[i];
                Plane plane;
                if (CollidesAgainist(e) && ResolveCollsion(e, out plane))
                {
                    OnCollisionWith(e, plane);
                }
            }
        }

        public virtual void OnCollisionWith(Entity e, Plane collsionPlane)
        {
        }
        #endregion
    }
}
