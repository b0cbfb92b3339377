// Stand-in for XNA 3.1 NetworkGamer: one gamer of a session as one machine sees it; ready flags are
// shared at once, nobody has a voice headset.
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly GamerRecord Record;

        internal NetworkGamer(NetworkSession session, GamerRecord record)
            : base(record.Gamertag)
        {
            Session = session;
            Record = record;
        }

        public byte Id { get { return Record.Id; } }

        public bool IsLocal { get { return Record.Owner == Session; } }

        public bool IsHost { get { return Session.Core.Host == Record; } }

        public bool HasVoice { get { return false; } }

        public bool IsDisposed { get; internal set; }

        public bool IsReady
        {
            get { return Record.IsReady; }
            set
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("NetworkGamer");
                if (!IsLocal)
                    throw new InvalidOperationException("Only a local gamer's IsReady can be set.");
                Record.IsReady = value;
            }
        }
    }
}
