/*
 * Static drawing helpers. One draws outlined text with a SpriteBatch; the other reads a model
 * mesh's vertex positions and triangles into lists supplied by the caller. Vertices from several
 * meshes can collect in the same lists, because each part's indices are shifted by the count
 * already there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing
{
    public static class DrawingTools
    {
        #region Text
        /// <summary>
        /// The eight neighbours of a pixel without the centre; each is scaled by the outline width.
        /// </summary>
        private static readonly Vector2[] OutlineOffsets =
        {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
            new Vector2(-1, 0), new Vector2(1, 0),
            new Vector2(-1, 1), new Vector2(0, 1), new Vector2(1, 1)
        };

        /// <summary>
        /// Draws the text with an outline: the outline colour at every offset of the given width, then the text.
        /// </summary>
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color textColor, Color outlineColor, int outlineWidth)
        {
            // Outline copies are drawn first, so the text drawn last sits on top; this needs an
            // active SpriteBatch Begin. A width of 2 shifts the copies by up to 2 pixels in each
            // direction, diagonals included.
            for (int i = 0; i < OutlineOffsets.Length; i++)
            {
                spriteBatch.DrawString(font, text, position + OutlineOffsets[i] * outlineWidth, outlineColor);
            }
            spriteBatch.DrawString(font, text, position, textColor);
        }

        /// <summary>
        /// Same as the string overload, for text held in a StringBuilder.
        /// </summary>
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, Vector2 position, Color textColor, Color outlineColor, int outlineWidth)
        {
            for (int i = 0; i < OutlineOffsets.Length; i++)
            {
                spriteBatch.DrawString(font, text, position + OutlineOffsets[i] * outlineWidth, outlineColor);
            }
            spriteBatch.DrawString(font, text, position, textColor);
        }
        #endregion

        #region Meshes
        /// <summary>
        /// Appends the mesh's vertex positions, transformed by the given matrix, and its triangles
        /// as index triples into the vertex list.
        /// </summary>
        public static void ExtractModelMeshData(ModelMesh mesh, ref Matrix transform, List<Vector3> vertices, List<TriangleVertexIndices> indices, bool includeNoncollidable)
        {
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                // A part's indices count from its own first vertex, so they are shifted by the
                // positions already in the list. If the list held 100 positions, the part's index
                // 0 becomes 100.
                int offset = vertices.Count;

                Vector3[] positions = new Vector3[part.NumVertices];
                // Reads one Vector3 per vertex, stepping by the stride from StreamOffset +
                // BaseVertex * VertexStride, so position must be the first element of the vertex.
                mesh.VertexBuffer.GetData<Vector3>(part.StreamOffset + part.BaseVertex * part.VertexStride,
                                                   positions, 0, part.NumVertices, part.VertexStride);
                for (int i = 0; i < positions.Length; i++)
                {
                    vertices.Add(Vector3.Transform(positions[i], transform));
                }

                // Three indices per primitive, so the part must be a triangle list.
                int indexCount = part.PrimitiveCount * 3;
                int[] elements = new int[indexCount];
                // 16-bit indices are read as ushort and widened, with 2 bytes per index in the
                // start offset; 32-bit indices use 4.
                if (mesh.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                {
                    ushort[] shortElements = new ushort[indexCount];
                    mesh.IndexBuffer.GetData<ushort>(part.StartIndex * 2, shortElements, 0, indexCount);
                    Array.Copy(shortElements, elements, indexCount);
                }
                else
                {
                    mesh.IndexBuffer.GetData<int>(part.StartIndex * 4, elements, 0, indexCount);
                }
                for (int i = 0; i < indexCount; i += 3)
                {
                    // Each consecutive group of three indices forms one triangle.
                    indices.Add(new TriangleVertexIndices(elements[i] + offset, elements[i + 1] + offset, elements[i + 2] + offset));
                }
            }
        }
        #endregion
    }
}
