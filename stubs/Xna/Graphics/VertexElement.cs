// Stand-in for XNA 3.1 VertexElement: one element of a vertex layout.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Stream { get; set; }
        public short Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementMethod VertexElementMethod { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }
        public byte UsageIndex { get; set; }

        /// <summary>
        /// This member is extra to the public XNA type. It gives the byte size of one element by
        /// format, and any format not listed counts as 4. For example, a Vector3 at offset 12 ends
        /// at 24.
        /// </summary>
        internal int Size
        {
            get
            {
                switch (VertexElementFormat)
                {
                    case VertexElementFormat.Vector2:
                    case VertexElementFormat.Short4:
                    case VertexElementFormat.NormalizedShort4:
                    case VertexElementFormat.Rgba64:
                    case VertexElementFormat.HalfVector4:
                        return 8;
                    case VertexElementFormat.Vector3: return 12;
                    case VertexElementFormat.Vector4: return 16;
                    case VertexElementFormat.Unused: return 0;
                    default: return 4;
                }
            }
        }
    }
}
