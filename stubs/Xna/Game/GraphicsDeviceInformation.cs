// Stand-in for XNA 3.1 GraphicsDeviceInformation: the settings a device is made with (the stand-in only offers them to the event).
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; } = new PresentationParameters();
    }
}
