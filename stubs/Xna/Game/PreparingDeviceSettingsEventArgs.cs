// Stand-in for XNA 3.1 PreparingDeviceSettingsEventArgs.
using System;

namespace Microsoft.Xna.Framework
{
    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; }
    }
}
