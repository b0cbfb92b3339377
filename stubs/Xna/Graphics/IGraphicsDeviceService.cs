// Stand-in for XNA 3.1 IGraphicsDeviceService: how content and components find the device.
namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }
}
