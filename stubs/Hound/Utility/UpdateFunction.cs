// Replacement for Hound's UpdateFunction: the job delegate the ThreadPool runs.
using Microsoft.Xna.Framework;

namespace Hound.Utility
{
    public delegate void UpdateFunction(GameTime gameTime);
}
