using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Menu
{
    /// <summary>
    /// Stage select's layout and sounds (content asset "StageSelect/Param/Parameters"), read with
    /// XmlSerializer. Src: a source rectangle in the stage select texture; Dst: where it is drawn.
    /// </summary>
    public class StageSelectParameters
    {
        // Cue names (bank set "Common").
        public string BGM;
        public string SE_Decide;
        public string SE_NotSelect;
        public string SE_JacketRoll;
        public string SE_MusicaLevel;
        public string SE_ProfileOpen;

        /// <summary>ms the ring rests before the profile window opens.</summary>
        public int ProfileWindowVisibleTime;

        /// <summary>Names of the text nodes of the appear dialog.</summary>
        public List<string> AppearMusicaLabel = new List<string>();
        public List<Color> BaseColor = new List<Color>();

        public List<Rectangle> JacketCurSrc = new List<Rectangle>();
        public List<Vector2> JacketCurDst = new List<Vector2>();

        public Rectangle[] RankSrc;
        public Vector2 RankDst;

        public Rectangle ProfileWindowSrc;
        public Vector2 ProfileWindowDst;
        public Rectangle ProfileCaptionSrc;
        public Vector2 ProfileCaptionDst;
        public Rectangle PrifileMsgRect;

        public Rectangle SceneNameSrc;
        public Vector2 SceneNameDst;

        public Rectangle[] MusicaLevelSrc;
        public Vector2 MusicaLevelDst;
        public Rectangle[] MusicaLevelCurSrc;
        public Vector2[] MusicaLevelCurDst;
    }
}
