// Stand-in for XNA 3.1 VertexBuffer: keeps the bytes set on it.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : GraphicsResource
    {
        readonly BufferStore store;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            GraphicsDevice = graphicsDevice;
            BufferUsage = usage;
            store = new BufferStore(sizeInBytes);
        }

        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(vertexType) * elementCount, usage) { }

        public BufferUsage BufferUsage { get; private set; }
        public int SizeInBytes { get { return store.Size; } }

        public void SetData<T>(T[] data) where T : struct
        {
            store.Write(0, data, 0, data.Length, 0);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            store.Write(0, data, startIndex, elementCount, 0);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride)
            where T : struct
        {
            store.Write(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            store.Read(0, data, 0, data.Length, 0);
        }
    }
}
