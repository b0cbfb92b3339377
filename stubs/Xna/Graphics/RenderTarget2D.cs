// Stand-in for XNA 3.1 RenderTarget2D: GetTexture gives one placeholder texture of its size, holding the screen lines resolved into it.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderTarget2D : RenderTarget
    {
        Texture2D texture;

        // Screen lines drawn since the target was set (setting it discards what it held, as on the Xbox 360).
        internal readonly List<string> Drawn = new List<string>();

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

        // Switching away from the target resolves what was drawn into its texture.
        internal void Resolve()
        {
            Texture2D resolved = GetTexture();
            resolved.Content = Drawn.ToArray();
            resolved.ContentFrame = ScreenLog.Frame;
        }
    }
}
