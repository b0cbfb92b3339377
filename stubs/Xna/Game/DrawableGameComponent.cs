// Stand-in for XNA 3.1 DrawableGameComponent: a component that loads content and draws.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class DrawableGameComponent : GameComponent, IDrawable
    {
        bool visible = true;
        int drawOrder;
        bool contentLoaded;

        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game?.GraphicsDevice; }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                OnVisibleChanged(this, EventArgs.Empty);
            }
        }

        public int DrawOrder
        {
            get { return drawOrder; }
            set
            {
                if (drawOrder == value)
                    return;
                drawOrder = value;
                OnDrawOrderChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;
        public event EventHandler DrawOrderChanged;

        // Content is loaded once, when the component is first initialised with a device present.
        public override void Initialize()
        {
            base.Initialize();
            // Loads content only if a device exists at this moment. XNA also follows the device
            // service's created, reset and disposing events to load or unload content later, but
            // this stub never does, so a component initialised without a device never gets
            // LoadContent.
            if (!contentLoaded && GraphicsDevice != null)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void OnVisibleChanged(object sender, EventArgs args)
        {
            VisibleChanged?.Invoke(this, args);
        }

        protected virtual void OnDrawOrderChanged(object sender, EventArgs args)
        {
            DrawOrderChanged?.Invoke(this, args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && contentLoaded)
            {
                contentLoaded = false;
                UnloadContent();
            }
            base.Dispose(disposing);
        }
    }
}
