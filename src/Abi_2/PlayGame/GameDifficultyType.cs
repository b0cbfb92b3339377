namespace Abi_2.PlayGame
{
	// ゲームの難易度
	public enum GameDifficultyType
	{
		/// <summary>
		/// Ordered from easiest to hardest.
		/// </summary>
		Easy,	// かんたん
		Normal,	// ふつう
		Hard,	// むずかしい
	}
}
