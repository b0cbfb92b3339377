/*
 * Repeats the Credit namespace's cursor region, stick and per-color counter types, here in the
 * Stage namespace.
 */
namespace Abi_2.Stage
{
	// カーソルの位置
	public enum CursorRange
	{
		Left,
		Right,
		LeftUp,
		LeftButtom,
		RightUp,
		RightButtom
	}

	// カーソルのスティック
	// 左右どちらを使用するのか
	public enum CursorStick
	{
		Left,
		Right
	}

	/// <summary>
	/// 発動SUPERボーナスの色ごとの数
	/// </summary>
	public struct SSColor
	{
		public int Red;
		public int Blue;
		public int Green;
		public int Yellow;
	}
}
