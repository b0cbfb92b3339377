/*
 * Keeps its own copy of a song sequence and serves it by index, by enumeration and by name.
 * TryGetValue matches names exactly and case-sensitively; with duplicate names the first wins, and
 * with no match it gives null and false.
 */
using System.Collections;
using System.Collections.Generic;

namespace Abi_2_Library.Media
{
    /// <summary>
    /// The songs MediaPlayer.FindSongs found, in the order asked for, looked up by name.
    /// </summary>
    public class SongCollection : IEnumerable<ISong>
    {
        readonly List<ISong> songs;

        public SongCollection(IEnumerable<ISong> songs)
        {
            // The input is copied, so later changes to the passed sequence do not reach this
            // collection; a null argument throws.
            this.songs = new List<ISong>(songs);
        }

        public int Count { get { return songs.Count; } }

        public ISong this[int index] { get { return songs[index]; } }

        public bool TryGetValue(string songName, out ISong song)
        {
            song = songs.Find(s => s.Name == songName);
            return song != null;
        }

        public IEnumerator<ISong> GetEnumerator() { return songs.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
