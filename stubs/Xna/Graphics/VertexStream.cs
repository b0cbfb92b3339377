// Stand-in for XNA 3.1 VertexStream and VertexStreamCollection: hold the buffer, offset and stride set on each stream.
namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexStream
    {
        internal VertexStream() { }

        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        /// <summary>
        /// Only stores the values; the XNA method also binds the buffer to the device's stream.
        /// </summary>
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        readonly VertexStream[] streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < streams.Length; i++)
                streams[i] = new VertexStream();
        }

        public VertexStream this[int index] { get { return streams[index]; } }
    }
}
