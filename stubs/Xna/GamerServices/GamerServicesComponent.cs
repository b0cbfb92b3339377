// Stand-in for XNA 3.1 GamerServicesComponent: the game loop pumps the Guide, so this does nothing.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
