/*
 * Places an XNA avatar in the scene graph. Each Avatar holds a description, an AvatarRenderer, a
 * collection of animators and two bone-transform arrays. Skeleton data, meaning the bind pose and
 * parent indices, comes from one shared renderer built from a random description, so all avatars
 * use its bone layout. Each update advances the animators by the scaled elapsed time, rebuilds
 * local transforms from the bind pose, composes them into absolute transforms and moves the
 * attached part entities. Draw hands the local transforms to the renderer once a description is
 * set and the renderer is ready; a description can also arrive asynchronously from a signed-in
 * gamer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using DRANOVAN.XNA.Drawing;

namespace DRANOVAN.XNA.Avatars
{
    /// <summary>
    /// An avatar in the scene: its description and renderer, the animations playing on it,
    /// and child entities that follow its bones.
    /// </summary>
    public class Avatar : Entity
    {
        #region Skeleton
        /// <summary>
        /// Shared renderer whose only use here is as a source of skeleton data, read through
        /// ParentBones and BindPose.
        /// </summary>
        private static AvatarRenderer _skeleton;

        /// <summary>
        /// Creates the shared renderer on first access from a random description and returns that
        /// same one afterwards.
        /// </summary>
        private static AvatarRenderer Skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    _skeleton = new AvatarRenderer(AvatarDescription.CreateRandom());
                }
                return _skeleton;
            }
        }

        /// <summary>
        /// Parent index of each bone; UpdateBones treats a negative parent as a root.
        /// </summary>
        public static IList<int> ParentBones
        {
            get { return Skeleton.ParentBones; }
        }

        internal static IList<Matrix> BindPose
        {
            get { return Skeleton.BindPose; }
        }

        /// <summary>
        /// The bone and every bone below it.
        /// </summary>
        public static List<int> FindInfluencedBones(AvatarBone bone)
        {
            // Works in one pass in index order: a bone joins when its parent has already joined,
            // which relies on every parent index being smaller than its child's. Example: starting
            // at bone 3 with ParentBones[5] == 3 and ParentBones[7] == 5, bone 5 and then bone 7
            // are added. Contains is a linear search, so the loop is quadratic in the bone count.
            List<int> bones = new List<int>();
            bones.Add((int)bone);
            for (int i = (int)bone + 1; i < ParentBones.Count; i++)
            {
                if (bones.Contains(ParentBones[i]))
                {
                    bones.Add(i);
                }
            }
            return bones;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set only by the player-index constructor.
        /// </summary>
        private SignedInGamer _signedInGamer;
        /// <summary>
        /// Null until a description is set; IsMale and IsLoaded test it.
        /// </summary>
        private AvatarDescription _description;
        /// <summary>
        /// Set by the private constructor to a renderer for a random description and replaced by
        /// SetDescription.
        /// </summary>
        private AvatarRenderer _renderer;
        private AvatarAnimationCollection _currentAnimations;
        private AvatarExpression _expression;
        /// <summary>
        /// Multiplier on elapsed game time in OnUpdate: 2 plays animations twice as fast and 0
        /// freezes them.
        /// </summary>
        private float _animationSpeed = 1.0f;
        /// <summary>
        /// Parent-relative bone transforms: the bind pose overwritten by the animators. The
        /// renderer draws from these.
        /// </summary>
        private Matrix[] _boneTransforms;
        /// <summary>
        /// Each bone's transform composed with its ancestors', in avatar space; used to place the
        /// parts.
        /// </summary>
        private Matrix[] _absoluteTransforms;
        /// <summary>
        /// At most one entity per bone, created by GetAvatarPart and repositioned in every
        /// UpdateBones.
        /// </summary>
        private Dictionary<AvatarBone, Entity> _parts = new Dictionary<AvatarBone, Entity>();
        #endregion

        #region Properties
        public SignedInGamer SignedInGamer
        {
            get { return _signedInGamer; }
        }

        public AvatarRenderer AvatarRenderer
        {
            get { return _renderer; }
        }

        public AvatarAnimationCollection CurrentAnimations
        {
            get { return _currentAnimations; }
        }

        public AvatarExpression Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        public float AnimationSpeed
        {
            get { return _animationSpeed; }
            set { _animationSpeed = value; }
        }

        public bool IsMale
        {
            // True while no description is set, as well as for a male body type.
            get { return _description == null || _description.BodyType == AvatarBodyType.Male; }
        }

        public bool IsLoaded
        {
            // The renderer built in the constructor never counts, because _description is still
            // null until SetDescription runs.
            get { return _description != null && _renderer.State == AvatarRendererState.Ready; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Shared set-up: a placeholder renderer and bone arrays sized to the shared skeleton, then
        /// one UpdateBones so the transforms hold a pose before the first update.
        /// </summary>
        private Avatar(AvatarAnimationManager animationManager)
        {
            _currentAnimations = new AvatarAnimationCollection(this, animationManager);
            _renderer = new AvatarRenderer(AvatarDescription.CreateRandom());
            _boneTransforms = new Matrix[BindPose.Count];
            _absoluteTransforms = new Matrix[BindPose.Count];
            UpdateBones();
        }

        public Avatar(AvatarAnimationManager animationManager, PlayerIndex playerIndex)
            : this(animationManager)
        {
            _signedInGamer = Gamer.SignedInGamers[playerIndex];
            // The description comes later through DescriptionLoaded; until then the avatar is not
            // loaded and draws nothing itself.
            AvatarDescription.BeginGetFromGamer(_signedInGamer, DescriptionLoaded, null);
        }

        public Avatar(AvatarAnimationManager animationManager, AvatarDescription description)
            : this(animationManager)
        {
            SetDescription(description);
        }

        public Avatar(AvatarAnimationManager animationManager, bool randomDescription)
            : this(animationManager)
        {
            // With false, no description is set and IsLoaded stays false.
            if (randomDescription)
            {
                SetDescription(AvatarDescription.CreateRandom());
            }
        }
        #endregion

        #region Description
        private void DescriptionLoaded(IAsyncResult result)
        {
            SetDescription(AvatarDescription.EndGetFromGamer(result));
        }

        public void SetDescription(byte[] descriptionData)
        {
            SetDescription(new AvatarDescription(descriptionData));
        }

        /// <summary>
        /// Builds the new renderer, copies the old one's lighting, then disposes the old one.
        /// _description is assigned after the swap.
        /// </summary>
        private void SetDescription(AvatarDescription description)
        {
            AvatarRenderer renderer = new AvatarRenderer(description);
            renderer.LightDirection = _renderer.LightDirection;
            renderer.LightColor = _renderer.LightColor;
            renderer.AmbientLightColor = _renderer.AmbientLightColor;
            _renderer.Dispose();
            _renderer = renderer;
            _description = description;
        }

        /// <summary>
        /// Whether the avatar shows when drawn.
        /// </summary>
        public bool IsVisibleAvatar(GraphicsDevice device)
        {
            // Needs both IsLoaded and a description that reports itself valid.
            return IsLoaded && _description.IsValid;
        }
        #endregion

        #region Bones
        /// <summary>
        /// An entity that follows the bone; children added to it move with the bone.
        /// </summary>
        public Entity GetAvatarPart(AvatarBone bone)
        {
            // Cached per bone, so repeated calls return the same entity. A new part gets its
            // bone's current absolute transform at once, so it is in place before the next update.
            Entity part;
            if (!_parts.TryGetValue(bone, out part))
            {
                part = new Entity();
                part.LocalToParent = _absoluteTransforms[(int)bone];
                Children.Add(part);
                _parts[bone] = part;
            }
            return part;
        }

        private void UpdateBones()
        {
            // Restarts from the bind pose each time, then each animator applies to the same array
            // in collection order.
            BindPose.CopyTo(_boneTransforms, 0);
            foreach (AvatarAnimator animation in _currentAnimations)
            {
                animation.Apply(_boneTransforms);
            }

            // Composes in index order, so each parent's absolute transform must already be done.
            // XNA matrices are row-vector, so local comes before parent: a bone whose parent is 0
            // gets local * absolute[0].
            for (int i = 0; i < _boneTransforms.Length; i++)
            {
                int parent = ParentBones[i];
                _absoluteTransforms[i] = parent < 0 ? _boneTransforms[i] : _boneTransforms[i] * _absoluteTransforms[parent];
            }

            // Parts are children of the avatar, so their LocalToParent is the avatar-space bone
            // transform.
            foreach (KeyValuePair<AvatarBone, Entity> part in _parts)
            {
                part.Value.LocalToParent = _absoluteTransforms[(int)part.Key];
            }
        }
        #endregion

        #region Entity Overrides
        protected override void OnUpdate(GameTime gameTime)
        {
            // Scales the tick count. Example: 16.67 ms at speed 0.5 gives about 8.33 ms. A
            // negative speed gives a negative span.
            TimeSpan elapsed = TimeSpan.FromTicks((long)(gameTime.ElapsedGameTime.Ticks * _animationSpeed));
            foreach (AvatarAnimator animation in _currentAnimations)
            {
                animation.Update(elapsed);
            }
            // Bones are rebuilt after the animators advance and before base.OnUpdate, so the parts
            // already carry this frame's transforms when it runs.
            UpdateBones();

            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            if (IsLoaded)
            {
                // World comes from the entity, and the pose from the local bone transforms.
                // base.Draw runs whether or not the avatar drew.
                _renderer.World = LocalToWorld;
                _renderer.View = view;
                _renderer.Projection = projection;
                _renderer.Draw(_boneTransforms, _expression);
            }
            base.Draw(device, gameTime, view, projection);
        }
        #endregion
    }
}
