namespace Abi_2_Library.Credit
{
    /// <summary>
    /// The credit stage's shared table (content asset "Credit/CreditData"), read with XmlSerializer; same
    /// meaning as StageCommonData.
    /// </summary>
    public class CreditStageCommonData
    {
        public int MaxSep;
        public float StartOffset;
        /// <summary>Indexed by game level (0 Easy, 1 Normal, 2 Hard).</summary>
        public int[] PhrasetoTime;
        public int[] MaxAddTime;
        public int[] TrackOffseTime;
        public bool[] EasyAutoTrack;
        /// <summary>[stage ID - 1][count - 1]: SE cue names; empty plays none.</summary>
        public string[][] YellowSEPSE;
    }
}
