namespace Abi_2_Library.Credit
{
    /// <summary>
    /// The credit stage's chart (content asset "Credit/" + StageData.PlacementData), read with
    /// XmlSerializer: its timed events, its panels and its credit strings. FadeStartTime, ms: the credits
    /// end once the song passes it.
    /// </summary>
    public class CreditStageEventList
    {
        public float FadeStartTime;
        public CreditStageEvent[] EventList = new CreditStageEvent[0];
        public CreditSepDefinition[] SepList = new CreditSepDefinition[0];
        /// <summary>The credit strings (text key and background colour).</summary>
        public CreditScoreDefinition[] ScoreList = new CreditScoreDefinition[0];
    }
}
