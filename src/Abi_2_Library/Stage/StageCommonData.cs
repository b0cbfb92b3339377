namespace Abi_2_Library.Stage
{
    /// <summary>
    /// The table every stage shares (content asset "Stage/Stage_Data"), read with XmlSerializer. Arrays
    /// are written as their element type's name (int, boolean, string), and jagged ones nest (ArrayOfInt,
    /// ArrayOfString).
    /// </summary>
    public class StageCommonData
    {
        public int MaxSep;
        public float StartOffset;

        // Indexed by game level (0 Easy, 1 Normal, 2 Hard).
        public int[] PhrasetoTime;
        public int[] MaxAddTime;
        public int[] GameOverRimitOffset;

        /// <summary>Indexed by stage number (0-9), ms.</summary>
        public int[] GameOverRimit;
        public int[] TrackOffseTime;
        public bool[] EasyAutoTrack;

        public int[] chainscoretable;
        public int[] chainphrasetable;
        public int[] colorscoretable;
        public int[] phraseTable;
        public float[] matchcolorbonustable;
        public int[] itemtimetable;
        public int Mismatchbonus;
        public int Mismatchphrasebonus;
        public int matchphrasebonus;

        /// <summary>[stage][0..2]: 1-based instrument icons.</summary>
        public int[][] StageIconTable;
        /// <summary>[stage][difficulty]: score thresholds, best rank first.</summary>
        public int[][][] StageRunkTable;
        /// <summary>[stage ID - 1][count - 1]: SE cue names; empty plays none.</summary>
        public string[][] YellowSEPSE;

        // Result bonuses.
        public int TwoChainBonus;
        public int ThreeChainBonus;
        public int FourChainBonus;
        public int Max_SSBonus;
        public int PerCussionBonus;
        public int TimeBonusOffset;
        public int CatchSEPBonus;
    }
}
