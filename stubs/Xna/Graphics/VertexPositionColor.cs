// Stand-in for XNA 3.1 VertexPositionColor: the vertex struct and its layout.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        /// <summary>
        /// Fixed: the Vector3 fills bytes 0 to 11 and the Color bytes 12 to 15.
        /// </summary>
        public static int SizeInBytes { get { return 16; } }
    }
}
