// Stand-in for XNA 3.1 TextureCube: a placeholder cube texture of the given size.
namespace Microsoft.Xna.Framework.Graphics
{
    public class TextureCube : Texture
    {
        public TextureCube(GraphicsDevice graphicsDevice, int size, int numberLevels, TextureUsage usage,
            SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Size = size;
            LevelCount = numberLevels == 0 ? 1 : numberLevels;
            Format = format;
        }

        public int Size { get; private set; }
    }
}
