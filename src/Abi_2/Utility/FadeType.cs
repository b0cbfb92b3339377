namespace Abi_2.Utility
{
	// [変数外部公開あり]
	// フェードの种类
	// このクラスの変数は外部公開のため変更してはいけない
	public enum FadeType
	{
		/// <summary>
		/// Other code depends on these members, so they must not be renamed or reordered.
		/// </summary>
		FadeIn,		// フェードイン
		FadeOut,	// フェードアウト
		Fixed,		// 固定(エラー発生時に使用する)
	}
}
