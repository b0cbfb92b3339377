// Stand-in plumbing (no XNA counterpart): where the stand-in reads its input script and writes its output lines.
using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static class StandIn
    {
        static readonly object writeLock = new object();

        /// <summary>The input script (see the README); standard input unless a test sets it.</summary>
        public static TextReader Input { get; set; } = Console.In;

        /// <summary>Where every output line goes; standard output unless a test sets it.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>The folder that the storage device selector hands out as the device.</summary>
        public static string StorageFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Storage");

        public static void WriteLine(string line)
        {
            lock (writeLock)
            {
                Output.WriteLine(line);
                Output.Flush();
            }
        }

        /// <summary>Resets the static state of every part (pads, keyboard, guide, sessions, screen log).</summary>
        public static void Reset()
        {
            Microsoft.Xna.Framework.Input.GamePad.Reset();
            Microsoft.Xna.Framework.Input.Keyboard.Reset();
            Hooks.ResetOthers();
        }
    }
}
