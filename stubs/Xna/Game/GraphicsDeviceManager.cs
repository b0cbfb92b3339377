// Stand-in for XNA 3.1 GraphicsDeviceManager: makes the stand-in device at the preferred back buffer size when the game starts.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager : IGraphicsDeviceService, IGraphicsDeviceManager, IDisposable
    {
        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public int PreferredBackBufferWidth { get; set; } = 800;

        public int PreferredBackBufferHeight { get; set; } = 600;

        public bool SynchronizeWithVerticalRetrace { get; set; } = true;

        public bool IsFullScreen { get; set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        void IGraphicsDeviceManager.CreateDevice()
        {
            CreateDevice();
        }

        void CreateDevice()
        {
            if (GraphicsDevice != null)
                return;
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            information.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            information.PresentationParameters.IsFullScreen = IsFullScreen;
            PreparingDeviceSettings?.Invoke(this, new PreparingDeviceSettingsEventArgs(information));
            PresentationParameters chosen = information.PresentationParameters;
            // Only the back buffer size reaches the device. Vertical sync and any other settings
            // the event handler picks are ignored.
            GraphicsDevice = new GraphicsDevice(chosen.BackBufferWidth, chosen.BackBufferHeight);
        }

        bool IGraphicsDeviceManager.BeginDraw()
        {
            return GraphicsDevice != null;
        }

        /// <summary>
        /// Empty in this stub, whereas XNA presents the back buffer here.
        /// </summary>
        void IGraphicsDeviceManager.EndDraw()
        {
        }

        public void Dispose()
        {
            // Drops the device without disposing it.
            GraphicsDevice = null;
        }
    }
}
