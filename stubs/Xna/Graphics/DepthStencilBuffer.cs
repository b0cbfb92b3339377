// Stand-in for XNA 3.1 DepthStencilBuffer: holds its size and format.
namespace Microsoft.Xna.Framework.Graphics
{
    public class DepthStencilBuffer : GraphicsResource
    {
        /// <summary>
        /// Records the arguments only; XNA allocates a depth surface here.
        /// </summary>
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public DepthFormat Format { get; private set; }
    }
}
