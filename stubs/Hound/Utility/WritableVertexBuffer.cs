// Replacement for Hound's WritableVertexBuffer: one XNA VertexBuffer split into a ring of regions; Flip moves to the next region and SetData writes there.
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Utility
{
    public class WritableVertexBuffer : IDisposable
    {
        readonly int regionSize;
        readonly int regionCount;
        int current;

        public WritableVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, int bufferCount)
        {
            regionSize = Math.Max(0, sizeInBytes);
            regionCount = Math.Max(1, bufferCount);
            VertexBuffer = new VertexBuffer(graphicsDevice, regionSize * regionCount, BufferUsage.WriteOnly);
        }

        public WritableVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes)
            : this(graphicsDevice, sizeInBytes, 3)
        {
        }

        public VertexBuffer VertexBuffer { get; private set; }

        public void Flip()
        {
            current = (current + 1) % regionCount;
        }

        // Writes into the current region and returns its offset in bytes (for Vertices[n].SetSource).
        public int SetData<T>(T[] data) where T : struct
        {
            return SetData(data, 0, data.Length);
        }

        public int SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            int offset = current * regionSize;
            if (elementCount > 0)
                VertexBuffer.SetData(offset, data, startIndex, elementCount, Unsafe.SizeOf<T>());
            return offset;
        }

        public void Dispose()
        {
            if (VertexBuffer != null)
            {
                VertexBuffer.Dispose();
                VertexBuffer = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
