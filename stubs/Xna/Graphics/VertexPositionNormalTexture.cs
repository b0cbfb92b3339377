// Stand-in for XNA 3.1 VertexPositionNormalTexture: the vertex struct and its layout.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        /// <summary>
        /// Fixed: two Vector3 values at 0 and 12, then a Vector2 at 24 taking 8 bytes, end at 32.
        /// </summary>
        public static int SizeInBytes { get { return 32; } }
    }
}
