// TEST HOOK of the stand-in (no XNA counterpart): lets a test play "the other machine" of an
// in-process session through the ordinary NetworkSession API.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.Net
{
    public sealed partial class NetworkSession
    {
        private static readonly AsyncLocal<string> simulatedMachine = new AsyncLocal<string>();

        // While the returned scope is open, Create, Find, Join and JoinInvited called from this
        // thread (and from async code or threads started from it) act as another machine whose only
        // local gamer has this gamertag: their localGamers argument is ignored (null is fine) and
        // that gamer's LocalNetworkGamer.SignedInGamer is null. Find never returns that machine's own
        // sessions. A session keeps its machine after the scope ends, and its members (Update,
        // SendData, ReceiveData, IsReady, StartGame, Dispose...) can then be used from anywhere.
        // To have the game accept an invite to such a session, call Guide.ShowGameInvite after
        // creating it (that offers the session most recently created), then feed `invite P`.
        public static IDisposable SimulateMachine(string gamertag)
        {
            if (string.IsNullOrEmpty(gamertag))
                throw new ArgumentNullException("gamertag");
            return new MachineScope(gamertag);
        }

        // The machine the calling code acts as; null for the game's own machine.
        private static string CurrentMachine
        {
            get { return simulatedMachine.Value; }
        }

        private sealed class MachineScope : IDisposable
        {
            private readonly string previous;
            private bool disposed;

            public MachineScope(string gamertag)
            {
                previous = simulatedMachine.Value;
                simulatedMachine.Value = gamertag;
            }

            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;
                simulatedMachine.Value = previous;
            }
        }
    }
}
