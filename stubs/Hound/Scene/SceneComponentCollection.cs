// Replacement for the component list of a Hound scene: a list of IGameComponent that ignores null.
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Hound.Scene
{
    public class SceneComponentCollection : Collection<IGameComponent>
    {
        protected override void InsertItem(int index, IGameComponent item)
        {
            // The game adds a component that may be null (a second pad trigger outside two-player play).
            if (item == null || Contains(item))
                return;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            if (item == null)
                return;
            base.SetItem(index, item);
        }
    }
}
