// Stand-in for XNA 3.1 GamePadThumbSticks: positions from -1 to 1, up positive.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
        {
            Left = Clamp(leftThumbstick);
            Right = Clamp(rightThumbstick);
        }

        public Vector2 Left { get; }
        public Vector2 Right { get; }

        static Vector2 Clamp(Vector2 value)
        {
            return new Vector2(Math.Clamp(value.X, -1f, 1f), Math.Clamp(value.Y, -1f, 1f));
        }
    }
}
