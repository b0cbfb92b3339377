// Stand-in for XNA 3.1 GamePadTriggers: 0 (released) to 1 (fully pressed).
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Unlike XNA, which defines == and != and a ToString giving both values, this stub has none of
    /// them.
    /// </summary>
    public struct GamePadTriggers
    {
        public GamePadTriggers(float leftTrigger, float rightTrigger)
        {
            Left = Math.Clamp(leftTrigger, 0f, 1f);
            Right = Math.Clamp(rightTrigger, 0f, 1f);
        }

        public float Left { get; }
        public float Right { get; }
    }
}
