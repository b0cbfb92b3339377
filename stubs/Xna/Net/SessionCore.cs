// Stand-in plumbing (no XNA counterpart): what the machines in one in-process session share, and
// one gamer of that session as every machine sees it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    internal sealed class SessionCore
    {
        public NetworkSessionType Type;
        public int MaxGamers;
        public int PrivateGamerSlots;
        public int PrivateUsed;                 // gamers who came in on a private slot
        public NetworkSessionProperties Properties;
        public NetworkSessionState State = NetworkSessionState.Lobby;
        public bool Open = true;                // can be found, joined, accepted from an invite
        public bool AllowJoinInProgress;
        public bool AllowHostMigration;
        public GamerRecord Host;
        public readonly List<NetworkSession> Views = new List<NetworkSession>();   // one per machine
        public readonly List<GamerRecord> Gamers = new List<GamerRecord>();
        private int nextId;

        public int OpenPrivateSlots
        {
            get { return Math.Max(0, PrivateGamerSlots - PrivateUsed); }
        }

        public int OpenPublicSlots
        {
            get { return Math.Max(0, MaxGamers - Gamers.Count - OpenPrivateSlots); }
        }

        public byte NextId()
        {
            return (byte)(nextId++);
        }
    }

    internal sealed class GamerRecord
    {
        public byte Id;
        public string Gamertag;
        public NetworkSession Owner;            // the machine's session on which this gamer is local
        public SignedInGamer SignedInGamer;     // null for a machine played by a test
        public bool IsReady;
        public bool InPrivateSlot;
    }
}
