/*
 * Lists the states the result screen moves through, including exit and error.
 */
namespace Abi_2.GameResult
{
	// リザルトシステムの状態
	public enum ResultState
	{
		Uninitialized,
		ScoreCount,
		RankView,
		InputWait,
		Menu,
		ExitWait,
		Exited,
		GameOver,
		Error,
	}
}
