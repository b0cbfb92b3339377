namespace Abi_2.PlayGame
{
	// ゲームモード
	public enum GameMode
	{
		/// <summary>
		/// Multi changes how cursor ranges are assigned in GamePlayerInfo.
		/// </summary>
		Unknown,	// 不明
		Arcade,		// アーケード
		Free,		// フリー
		Multi,		// マルチ
		Network,	// ネットワーク
	}
}
