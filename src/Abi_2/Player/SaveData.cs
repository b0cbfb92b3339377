/*
 * Holds save state as ten stage-open flags and ten ScoreData slots, which start out null.
 */
namespace Abi_2.Player
{
    public class SaveData
    {
        public bool[] OpenStage = new bool[10];
        public ScoreData[] RankData = new ScoreData[10];
    }

    public class ScoreData
    {
        public long Score;
        public int MaxSS;
        public string GamerName;
    }
}
