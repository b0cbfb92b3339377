// Stand-in for XNA 3.1 AvailableNetworkSession: what Find saw of a session of another machine in
// this process, and the gamers that Join brings into it.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class AvailableNetworkSession
    {
        internal readonly SessionCore Core;
        internal readonly NetworkSession.Joiner Joiner;

        internal AvailableNetworkSession(SessionCore core, NetworkSession.Joiner joiner)
        {
            Core = core;
            Joiner = joiner;
            HostGamertag = core.Host.Gamertag;
            CurrentGamerCount = core.Gamers.Count;
            OpenPublicGamerSlots = core.OpenPublicSlots;
            OpenPrivateGamerSlots = core.OpenPrivateSlots;
            SessionProperties = core.Properties.Copy();
        }

        public string HostGamertag { get; private set; }

        public int CurrentGamerCount { get; private set; }

        public int OpenPublicGamerSlots { get; private set; }

        public int OpenPrivateGamerSlots { get; private set; }

        public NetworkSessionProperties SessionProperties { get; private set; }
    }
}
