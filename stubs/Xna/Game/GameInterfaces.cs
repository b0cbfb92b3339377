// Stand-in for XNA 3.1 IGameComponent, IUpdateable and IDrawable.
using System;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }
        event EventHandler EnabledChanged;
        event EventHandler UpdateOrderChanged;
        void Update(GameTime gameTime);
    }

    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }
        event EventHandler VisibleChanged;
        event EventHandler DrawOrderChanged;
        void Draw(GameTime gameTime);
    }
}
