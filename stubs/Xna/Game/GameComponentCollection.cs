// Stand-in for XNA 3.1 GameComponentCollection: a collection of components that reports additions and removals.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        public event EventHandler<GameComponentCollectionEventArgs> ComponentAdded;
        public event EventHandler<GameComponentCollectionEventArgs> ComponentRemoved;

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (IndexOf(item) != -1)
                throw new ArgumentException("The component is already in the collection.");
            base.InsertItem(index, item);
            if (item != null)
                ComponentAdded?.Invoke(this, new GameComponentCollectionEventArgs(item));
        }

        protected override void RemoveItem(int index)
        {
            IGameComponent item = this[index];
            base.RemoveItem(index);
            if (item != null)
                ComponentRemoved?.Invoke(this, new GameComponentCollectionEventArgs(item));
        }

        protected override void ClearItems()
        {
            IGameComponent[] items = new IGameComponent[Count];
            CopyTo(items, 0);
            base.ClearItems();
            foreach (IGameComponent item in items)
                if (item != null)
                    ComponentRemoved?.Invoke(this, new GameComponentCollectionEventArgs(item));
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            throw new NotSupportedException("Components cannot be replaced in place.");
        }
    }

    public class GameComponentCollectionEventArgs : EventArgs
    {
        public GameComponentCollectionEventArgs(IGameComponent gameComponent)
        {
            GameComponent = gameComponent;
        }

        public IGameComponent GameComponent { get; }
    }
}
