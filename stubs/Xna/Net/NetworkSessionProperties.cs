// Stand-in for XNA 3.1 NetworkSessionProperties: eight optional integers a session is created and
// found with (a null search value matches anything).
namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        public int Count { get { return values.Length; } }

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            values.CopyTo(copy.values, 0);
            return copy;
        }

        // True when every value set in search is the same here.
        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null)
                return true;
            for (int i = 0; i < values.Length; i++)
            {
                if (search.values[i].HasValue && search.values[i] != values[i])
                    return false;
            }
            return true;
        }
    }
}
