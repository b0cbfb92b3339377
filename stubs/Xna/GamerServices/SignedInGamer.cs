// Stand-in for XNA 3.1 SignedInGamer: a local profile (gamertag PlayerN on pad N), always allowed
// online, with an avatar made from its gamertag.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class SignedInGamer : Gamer
    {
        private static readonly List<SignedInGamer> list = new List<SignedInGamer>();
        internal static readonly SignedInGamerCollection Collection = new SignedInGamerCollection(list);

        private AvatarDescription avatar;

        internal SignedInGamer(PlayerIndex playerIndex)
            : base("Player" + ((int)playerIndex + 1))
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive { get { return true; } }

        public bool IsGuest { get { return false; } }

        public GamerPrivileges Privileges { get; private set; }

        public AvatarDescription Avatar
        {
            get
            {
                if (avatar == null)
                    avatar = AvatarDescription.FromGamertag(Gamertag);
                return avatar;
            }
        }

        // Signs in a profile on the pad unless one is there; returns the new gamer or null.
        internal static SignedInGamer SignIn(PlayerIndex index)
        {
            if (Collection[index] != null)
                return null;
            SignedInGamer gamer = new SignedInGamer(index);
            int at = 0;
            while (at < list.Count && list[at].PlayerIndex < index)
                at++;
            list.Insert(at, gamer);
            StandIn.WriteLine("guide: signed in " + gamer.Gamertag);
            EventHandler<SignedInEventArgs> handler = SignedIn;
            if (handler != null)
                handler(null, new SignedInEventArgs(gamer));
            return gamer;
        }

        internal static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = Collection[index];
            if (gamer == null)
                return;
            list.Remove(gamer);
            StandIn.WriteLine("guide: signed out " + gamer.Gamertag);
            EventHandler<SignedOutEventArgs> handler = SignedOut;
            if (handler != null)
                handler(null, new SignedOutEventArgs(gamer));
        }

        // Nobody signed in, no handlers (those of an earlier game in this process are dropped).
        internal static void Reset()
        {
            list.Clear();
            SignedIn = null;
            SignedOut = null;
        }
    }
}
