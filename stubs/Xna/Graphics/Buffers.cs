// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum IndexElementSize
    {
        SixteenBits,
        ThirtyTwoBits
    }

    /// <summary>
    /// Vertex bytes kept in memory.
    /// </summary>
    public class VertexBuffer
    {
        private readonly byte[] _data;

        internal VertexBuffer(byte[] data)
        {
            _data = data;
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan(startIndex, elementCount));
            for (int i = 0; i < elementCount; i++)
            {
                _data.AsSpan(offsetInBytes + i * vertexStride, size).CopyTo(target.Slice(i * size));
            }
        }
    }

    /// <summary>
    /// Index bytes kept in memory.
    /// </summary>
    public class IndexBuffer
    {
        private readonly byte[] _data;

        internal IndexBuffer(byte[] data, IndexElementSize elementSize)
        {
            _data = data;
            IndexElementSize = elementSize;
        }

        public IndexElementSize IndexElementSize { get; private set; }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan(startIndex, elementCount));
            _data.AsSpan(offsetInBytes, target.Length).CopyTo(target);
        }
    }
}
