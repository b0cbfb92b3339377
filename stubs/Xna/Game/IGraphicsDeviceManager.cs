// Stand-in for XNA 3.1 IGraphicsDeviceManager: what Game asks of the object that makes the device.
namespace Microsoft.Xna.Framework
{
    public interface IGraphicsDeviceManager
    {
        bool BeginDraw();
        void CreateDevice();
        void EndDraw();
    }
}
