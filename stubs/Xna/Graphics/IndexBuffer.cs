// Stand-in for XNA 3.1 IndexBuffer: keeps the indices set on it.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class IndexBuffer : GraphicsResource
    {
        readonly BufferStore store;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage,
            IndexElementSize elementSize)
        {
            GraphicsDevice = graphicsDevice;
            BufferUsage = usage;
            IndexElementSize = elementSize;
            store = new BufferStore(sizeInBytes);
        }

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(indexType) * elementCount, usage,
                Marshal.SizeOf(indexType) == 4 ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits) { }

        public BufferUsage BufferUsage { get; private set; }
        public IndexElementSize IndexElementSize { get; private set; }
        public int SizeInBytes { get { return store.Size; } }

        /// <summary>
        /// A null array fails with NullReferenceException here, where XNA throws
        /// ArgumentNullException.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
            store.Write(0, data, 0, data.Length, 0);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            store.Write(0, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            store.Read(0, data, 0, data.Length, 0);
        }
    }
}
