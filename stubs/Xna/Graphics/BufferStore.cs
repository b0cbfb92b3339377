// Stand-in helper (no XNA counterpart): the bytes behind a vertex or index buffer, so SetData/GetData keep the data.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    internal class BufferStore
    {
        byte[] bytes;

        internal BufferStore(int sizeInBytes) { bytes = new byte[Math.Max(0, sizeInBytes)]; }

        internal int Size { get { return bytes.Length; } }

        // Writes elementCount elements from data[startIndex] at offsetInBytes, one every stride bytes
        // (stride 0: packed). Writing past the end grows the store rather than throwing.
        internal void Write<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int elementSize = Unsafe.SizeOf<T>();
            if (stride <= 0)
                stride = elementSize;
            int end = offsetInBytes + (elementCount == 0 ? 0 : (elementCount - 1) * stride + elementSize);
            if (end > bytes.Length)
                Array.Resize(ref bytes, end);
            ReadOnlySpan<T> source = data.AsSpan(startIndex, elementCount);
            for (int i = 0; i < elementCount; i++)
                MemoryMarshal.AsBytes(source.Slice(i, 1)).CopyTo(bytes.AsSpan(offsetInBytes + i * stride));
        }

        internal void Read<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int elementSize = Unsafe.SizeOf<T>();
            if (stride <= 0)
                stride = elementSize;
            Span<T> target = data.AsSpan(startIndex, elementCount);
            for (int i = 0; i < elementCount; i++)
            {
                int at = offsetInBytes + i * stride;
                Span<byte> into = MemoryMarshal.AsBytes(target.Slice(i, 1));
                into.Clear();
                if (at < bytes.Length)
                    bytes.AsSpan(at, Math.Min(elementSize, bytes.Length - at)).CopyTo(into);
            }
        }
    }
}
