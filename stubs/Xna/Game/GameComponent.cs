// Stand-in for XNA 3.1 GameComponent: an updateable part of the game.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        bool enabled = true;
        int updateOrder;

        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                OnEnabledChanged(this, EventArgs.Empty);
            }
        }

        public int UpdateOrder
        {
            get { return updateOrder; }
            set
            {
                if (updateOrder == value)
                    return;
                updateOrder = value;
                OnUpdateOrderChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler EnabledChanged;
        public event EventHandler UpdateOrderChanged;
        public event EventHandler Disposed;

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void OnEnabledChanged(object sender, EventArgs args)
        {
            EnabledChanged?.Invoke(this, args);
        }

        protected virtual void OnUpdateOrderChanged(object sender, EventArgs args)
        {
            UpdateOrderChanged?.Invoke(this, args);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            // As XNA does: a disposed component leaves the game's collection.
            lock (this)
            {
                Game?.Components.Remove(this);
                Disposed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
