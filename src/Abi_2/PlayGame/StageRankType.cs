/*
 * Stage ranks S, A, B, C and D, plus Unknown.
 */
namespace Abi_2.PlayGame
{
	// ステージのランク
	public enum StageRankType
	{
		S,
		A,
		B,
		C,
		D,
		Unknown,
	}
}
