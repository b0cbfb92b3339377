// Stand-in for XNA 3.1 KeyboardState: the keys held in the current frame.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public struct KeyboardState
    {
        readonly Keys[] keys;

        public KeyboardState(params Keys[] keys)
        {
            this.keys = keys == null ? Array.Empty<Keys>() : (Keys[])keys.Clone();
        }

        public bool IsKeyDown(Keys key)
        {
            return keys != null && Array.IndexOf(keys, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }

        public Keys[] GetPressedKeys()
        {
            return keys == null ? Array.Empty<Keys>() : (Keys[])keys.Clone();
        }
    }
}
