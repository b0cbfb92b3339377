/*
 * Lists the lifecycle states of a stage, in the Stage namespace.
 */
namespace Abi_2.Stage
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
