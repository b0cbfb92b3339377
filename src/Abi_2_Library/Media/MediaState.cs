// The game's media player states (its own, like XNA's MediaState) and the song search orders.
namespace Abi_2_Library.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused,
    }

    /// <summary>Order of the songs that MediaPlayer.FindSongs returns.</summary>
    public enum FindTargetType
    {
        /// <summary>The order of the song list.</summary>
        Default,
        /// <summary>By song name.</summary>
        Alphabet,
    }
}
