// Stand-in for XNA 3.1 GamerCollection<T>: a read-only view over a list kept by its owner.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }
}
