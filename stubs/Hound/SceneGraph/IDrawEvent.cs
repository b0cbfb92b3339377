// Replacement for Hound's IDrawEvent: a draw pass set-up that the scene graph nodes draw through.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.SceneGraph
{
    public interface IDrawEvent
    {
        GraphicsDevice GraphicsDevice { get; }
        Matrix World { get; set; }
        void CommitChanges();
        // Called by the manager before Draw each frame.
        void Prepare(SceneGraphManager scenegraph, GameTime gametime);
        // Sets up the passes and calls scenegraph.Draw(gametime, this, pass) for each.
        void Draw(SceneGraphManager scenegraph, GameTime gametime);
    }
}
