namespace Abi_2_Library.Stage
{
    /// <summary>
    /// A stage's chart (content asset "Stage/" + StageData.PlacementData): its timed events (sorted by
    /// their time, ms of song position), its panels and its score panels, read with XmlSerializer.
    /// </summary>
    public class StageEventList
    {
        public StageEvent[] EventList = new StageEvent[0];
        public SepDefinition[] SepList = new SepDefinition[0];
        public ScoreDefinition[] ScoreList = new ScoreDefinition[0];
    }
}
