// Stand-in for XNA 3.1 Gamer: a gamertag; the base of SignedInGamer and of the network gamers.
namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        public string DisplayName { get { return Gamertag; } }

        public object Tag { get; set; }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return SignedInGamer.Collection; }
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }
}
