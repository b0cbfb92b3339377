namespace Abi_2_Library.Media
{
    /// <summary>
    /// The game's media player states (its own, like XNA's MediaState).
    /// </summary>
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
