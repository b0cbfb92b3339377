// Stand-in for XNA 3.1 VertexPositionColorTexture: the vertex struct and its layout.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        /// <summary>
        /// Fixed: the Vector3 at 0 takes 12 bytes, the Color at 12 takes 4, and the Vector2 at 16
        /// takes 8, so the vertex ends at 24.
        /// </summary>
        public static int SizeInBytes { get { return 24; } }
    }
}
