// Replacement for Hound's IController: controls a scene graph node (SceneGraphNode.Controller), called on each of its updates.
using Microsoft.Xna.Framework;

namespace Hound.Graphics.SceneGraph
{
    public interface IController
    {
        void UpdateNode(SceneGraphNode target, GameTime gameTime);
    }
}
