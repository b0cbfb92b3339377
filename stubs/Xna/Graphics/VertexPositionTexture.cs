// Stand-in for XNA 3.1 VertexPositionTexture: the vertex struct and its layout.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        /// <summary>
        /// Fixed: the Vector3 at 0 takes 12 bytes and the Vector2 at 12 takes 8, ending at 20.
        /// </summary>
        public static int SizeInBytes { get { return 20; } }
    }
}
