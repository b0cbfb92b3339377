// Stand-in for XNA 3.1 RenderTarget2D: GetTexture gives one placeholder texture of its size.
namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderTarget2D : RenderTarget
    {
        Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            LevelCount = numberLevels == 0 ? 1 : numberLevels;
            Format = format;
        }

        public Texture2D GetTexture()
        {
            if (texture == null)
                texture = new Texture2D(GraphicsDevice, Width, Height, LevelCount, TextureUsage.None, Format)
                {
                    Name = Name
                };
            return texture;
        }
    }
}
