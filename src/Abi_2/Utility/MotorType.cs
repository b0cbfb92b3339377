namespace Abi_2.Utility
{
	// モーターの種类
	public enum MotorType
	{
		/// <summary>
		/// Matches CursorStick, left to left, as used in SetVibration.
		/// </summary>
		Left,		// 左モーター
		Right,		// 右モーター
	}
}
