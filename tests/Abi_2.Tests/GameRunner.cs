using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Abi_2.Tests
{
    /// <summary>
    /// Starts GameMain as Program does, with the input lines in place of standard input, and
    /// returns what it printed. The full version is set only here, and set back after the run.
    /// setup runs just before the game does (to add a component, or wrap StandIn.Input).
    /// </summary>
    internal static class GameRunner
    {
        public static string Run(string input, bool fullVersion = false, string storage = null, Action<GameMain> inspect = null, Action<GameMain> setup = null)
        {
            StandIn.Reset();
            StringWriter output = new StringWriter();
            StandIn.Input = new StringReader(input);
            StandIn.Output = output;
            StandIn.StorageFolder = storage ?? NewStorage();
            Guide.SimulateTrialMode = !fullVersion;
            try
            {
                using (GameMain game = new GameMain())
                {
                    if (setup != null)
                        setup(game);
                    game.Run();
                    if (inspect != null)
                        inspect(game);
                }
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                StandIn.Input = Console.In;
                StandIn.Output = Console.Out;
            }
            return output.ToString();
        }

        /// <summary>
        /// Called from a marked line, holds the game's thread until its own background work (the
        /// save and load threads) shows its result, at most 10 s: frames run far faster than 60 a second.
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("the game's background work did not finish");
                System.Threading.Thread.Sleep(5);
            }
        }

        public static string NewStorage()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Abi_2.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    // Runs the test's step on the game thread, between two frames, where the input has a "# mark" line.
    sealed class MarkedInput : TextReader
    {
        readonly TextReader script;
        readonly Action mark;

        public MarkedInput(TextReader script, Action mark)
        {
            this.script = script;
            this.mark = mark;
        }

        public override string ReadLine()
        {
            string line = script.ReadLine();
            if (line == "# mark")
                mark();
            return line;
        }
    }
}
