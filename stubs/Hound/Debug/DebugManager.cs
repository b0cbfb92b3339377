// Replacement for Hound.Debug.DebugManager: the shared debug component, registered as a game service.
using Microsoft.Xna.Framework;

namespace Hound.Debug
{
    public class DebugManager : DrawableGameComponent
    {
        public DebugManager(Game game) : base(game)
        {
            game.Services.AddService(typeof(DebugManager), this);
        }
    }
}
