namespace Abi_2.GameResult
{
	// スコア情報
	public struct ScoreInfo
	{
		/// <summary>
		/// Values filled into the result for one play.
		/// </summary>
		public int Score;				// 通常スコア
		public int TwoChainCount;		// 2ch数
		public int ThreeChainCount;		// 3ch数
		public int FourChainCount;		// 4ch数
		public int Max_SSCount;			// 最大ss
		public int PerCussionScore;		// 正面抜きスコア
		public int CatchSepCount;		// 取ったパネル
		public int TimeBonus;			// タイムボーナス
		public bool IsNotInterrupted;	// 中断されていないか
		public int TotalScore;			// トータルスコア
	}
}
