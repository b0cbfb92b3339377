// Stand-in for XNA 3.1 Texture: the base of the placeholder textures; holds no pixels on a device.
namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        public SurfaceFormat Format { get; internal set; } = SurfaceFormat.Color;
        public int LevelCount { get; internal set; } = 1;
    }
}
