// Stand-in for XNA 3.1 Keyboard: keys come from the input script, one queued key (or key chord) a frame.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        static readonly object keyLock = new object();
        static readonly Queue<Keys[]> queued = new Queue<Keys[]>();
        static KeyboardState current = new KeyboardState();

        public static KeyboardState GetState()
        {
            lock (keyLock)
                return current;
        }

        // Queues keys held together for one frame. The same keys twice in a row get a frame with
        // nothing held between them, so that a reader of newly pressed keys sees both presses.
        internal static void Queue(params Keys[] keys)
        {
            lock (keyLock)
            {
                Keys[] last = queued.Count > 0 ? queued.ToArray()[queued.Count - 1] : current.GetPressedKeys();
                if (last.Length > 0 && last.AsSpan().SequenceEqual(keys))
                    queued.Enqueue(Array.Empty<Keys>());
                queued.Enqueue(keys);
            }
        }

        // Called once a frame by the input script: the next queued keys are held this frame.
        internal static void NextFrame()
        {
            lock (keyLock)
                current = queued.Count > 0 ? new KeyboardState(queued.Dequeue()) : new KeyboardState();
        }

        internal static void Reset()
        {
            lock (keyLock)
            {
                queued.Clear();
                current = new KeyboardState();
            }
        }
    }
}
