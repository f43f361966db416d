// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Bones, meshes and Tag; nothing is rendered.
    /// </summary>
    public sealed class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes, object tag)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
            Tag = tag;
        }

        #region Properties
        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public object Tag { get; set; }
        #endregion

        /// <summary>
        /// Each bone's transform times its parent's absolute transform (parents come before their children).
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            // This stub checks no argument, so a null array throws NullReferenceException and a
            // short one IndexOutOfRangeException; XNA checks the array first and throws
            // ArgumentNullException or ArgumentOutOfRangeException.
            foreach (ModelBone bone in Bones)
            {
                destinationBoneTransforms[bone.Index] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    public sealed class ModelBone
    {
        internal ModelBone(string name, int index, Matrix transform)
        {
            Name = name;
            Index = index;
            Transform = transform;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; internal set; }
        public Matrix Transform { get; set; }
    }

    /// <summary>
    /// One part: positions only (stride 12), 16-bit indices when they fit, else 32-bit; one BasicEffect.
    /// </summary>
    public sealed class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, float[] positions, int[] indices)
        {
            Name = name;
            ParentBone = parentBone;
            VertexBuffer = new VertexBuffer(MemoryMarshal.AsBytes(positions.AsSpan()).ToArray());
            if (indices.All(index => index <= ushort.MaxValue))
            {
                ushort[] shortIndices = indices.Select(index => (ushort)index).ToArray();
                IndexBuffer = new IndexBuffer(MemoryMarshal.AsBytes(shortIndices.AsSpan()).ToArray(), IndexElementSize.SixteenBits);
            }
            else
            {
                IndexBuffer = new IndexBuffer(MemoryMarshal.AsBytes(indices.AsSpan()).ToArray(), IndexElementSize.ThirtyTwoBits);
            }
            ModelMeshPart part = new ModelMeshPart();
            part.Effect = new BasicEffect();
            part.NumVertices = positions.Length / 3;
            part.PrimitiveCount = indices.Length / 3;
            part.VertexStride = 12;
            MeshParts = new ModelMeshPartCollection(new[] { part });
            Effects = new ModelEffectCollection(new[] { part.Effect });
        }

        #region Properties
        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public ModelEffectCollection Effects { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        #endregion

        /// <summary>
        /// Draw does nothing in this stub; XNA's ModelMesh.Draw draws every part of the mesh with
        /// its effect from the mesh's vertex and index buffers.
        /// </summary>
        public void Draw()
        {
        }
    }

    public sealed class ModelMeshPart
    {
        internal ModelMeshPart()
        {
        }

        public Effect Effect { get; set; }
        public int StreamOffset { get; private set; }
        public int BaseVertex { get; private set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; private set; }
        public int PrimitiveCount { get; internal set; }
        public int VertexStride { get; internal set; }
    }

    #region Collections
    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones)
            : base(bones)
        {
        }

        public ModelBone this[string boneName]
        {
            get
            {
                foreach (ModelBone bone in this)
                {
                    if (bone.Name == boneName)
                    {
                        return bone;
                    }
                }
                throw new KeyNotFoundException(boneName);
            }
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes)
            : base(meshes)
        {
        }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects)
            : base(effects)
        {
        }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts)
            : base(parts)
        {
        }
    }
    #endregion
}
