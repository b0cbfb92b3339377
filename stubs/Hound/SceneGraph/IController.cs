// Replacement for Hound's IController: marks an object that controls a scene graph node (SceneGraphNode.Controller).
namespace Hound.Graphics.SceneGraph
{
    public interface IController
    {
    }
}
