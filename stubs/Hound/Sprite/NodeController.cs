// Replacement for Hound's sprite node controller: animates the node it is drawn for, from that node's Time.
using Microsoft.Xna.Framework.Content;

namespace Hound.Graphics.Sprite
{
    public abstract class NodeController
    {
        internal abstract void Apply(Node node, ref SpriteTransform local);

        internal virtual void Load(ContentManager content)
        {
        }
    }
}
