using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Abi_2_Library.Media
{
    /// <summary>
    /// The game's song list (content asset "Audio/SongList"): each song's name, length and the cues of its
    /// tracks.
    /// </summary>
    public class SongList
    {
        [XmlElement("Song")]
        public List<SongInfo> Songs = new List<SongInfo>();
    }

    public class SongInfo : ISong
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Length in milliseconds.</summary>
        [XmlAttribute]
        public double Length { get; set; }

        /// <summary>Cue names of the tracks in bank set "Common": 0 = main part, 1-4 = instrument tracks.</summary>
        [XmlElement("Track")]
        public List<string> Tracks { get; set; } = new List<string>();

        [XmlIgnore]
        public TimeSpan Duration { get { return TimeSpan.FromMilliseconds(Length); } }
    }
}
