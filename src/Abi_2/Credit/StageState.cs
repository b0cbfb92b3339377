/*
 * Lists the lifecycle states a stage can be in.
 */
namespace Abi_2.Credit
{
	// ステージの状態を定義する
	public enum StageState
	{
		Uninitialized,
		StartWait,
		Enable,
		Pause,
		ExitWait,
		Exited,
		Reset,
		GameOverWait,
		GameOver,
		Error,
	}
}
