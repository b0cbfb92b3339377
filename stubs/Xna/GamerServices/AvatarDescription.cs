// Stand-in for XNA 3.1 AvatarDescription: opaque appearance data; a valid one is 1021 bytes, whose
// first byte's low bit gives the body type here.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        private const int Size = 1021;
        private static Random random = new Random(0);
        private readonly byte[] description;

        public AvatarDescription(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            description = (byte[])data.Clone();
        }

        public byte[] Description { get { return (byte[])description.Clone(); } }

        public bool IsValid { get { return description.Length == Size; } }

        public AvatarBodyType BodyType
        {
            get
            {
                return description.Length > 0 && (description[0] & 1) == 1 ? AvatarBodyType.Female : AvatarBodyType.Male;
            }
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[Size];
            lock (random)
                random.NextBytes(data);
            return new AvatarDescription(data);
        }

        // The same gamertag always gives the same avatar (PlayerN: odd N male, even N female).
        internal static AvatarDescription FromGamertag(string gamertag)
        {
            int seed = 0;
            foreach (char c in gamertag)
                seed = seed * 31 + c;
            byte[] data = new byte[Size];
            new Random(seed).NextBytes(data);
            char last = gamertag.Length > 0 ? gamertag[gamertag.Length - 1] : '1';
            data[0] = (byte)((data[0] & ~1) | (last % 2 == 0 ? 1 : 0));
            return new AvatarDescription(data);
        }

        internal static void Reset()
        {
            random = new Random(0);
        }
    }
}
