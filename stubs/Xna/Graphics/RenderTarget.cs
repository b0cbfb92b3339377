// Stand-in for XNA 3.1 RenderTarget: the base of render targets; holds size and format.
namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class RenderTarget : GraphicsResource
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public SurfaceFormat Format { get; protected set; }
        public int LevelCount { get; protected set; }
    }
}
