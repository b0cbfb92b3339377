using System;

namespace Abi_2_Library.Media
{
    /// <summary>
    /// A song of the game's song list, as the stages see it.
    /// </summary>
    public interface ISong
    {
        string Name { get; }
        TimeSpan Duration { get; }
    }
}
