/*
 * Draws a Model at the entity's world transform, setting world, view and projection on each
 * BasicEffect of its meshes; other effect types draw with whatever parameters they already hold.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// An entity drawn as a model. Render states are left to the scene and to overrides.
    /// </summary>
    public class ModelEntity : Entity
    {
        /// <summary>
        /// Reused across draws and reallocated only when the model's bone count changes, such as
        /// after Model is replaced.
        /// </summary>
        private Matrix[] _boneTransforms;

        public ModelEntity(Model model)
        {
            Model = model;
        }

        public Model Model { get; set; }

        #region Lighting
        /// <summary>
        /// Only BasicEffect instances are changed and others are left as they are; Model must not
        /// be null here.
        /// </summary>
        public void EnableDefaultLighting()
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        basicEffect.EnableDefaultLighting();
                    }
                }
            }
        }

        public void EnablePerPixelLighting()
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        basicEffect.LightingEnabled = true;
                        basicEffect.PreferPerPixelLighting = true;
                    }
                }
            }
        }
        #endregion

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            if (Model == null)
            {
                return;
            }
            if (_boneTransforms == null || _boneTransforms.Length != Model.Bones.Count)
            {
                _boneTransforms = new Matrix[Model.Bones.Count];
            }
            // Absolute transforms place each bone in model space by combining it with its
            // ancestors' transforms.
            Model.CopyAbsoluteBoneTransformsTo(_boneTransforms);

            Matrix world = LocalToWorld;
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        // Bone transform first, then the entity's: the mesh is placed within the
                        // model, then the model in the world.
                        basicEffect.World = _boneTransforms[mesh.ParentBone.Index] * world;
                        basicEffect.View = view;
                        basicEffect.Projection = projection;
                    }
                }
                // Draws after every effect of the mesh has its matrices set.
                mesh.Draw();
            }
        }
    }
}
