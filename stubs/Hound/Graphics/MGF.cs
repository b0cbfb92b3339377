// Replacement for Hound's MGF post-effect host: draws its child components (the glow pass of strength BoostLvel draws nothing here).
using Hound.Utility;
using Microsoft.Xna.Framework;

namespace Hound.Graphics
{
    public class MGF : HierarchicalDrawableComponent
    {
        public MGF(Game game)
            : base(game)
        {
        }

        // Glow strength (the spelling is the game's).
        public float BoostLvel { get; set; }
    }
}
