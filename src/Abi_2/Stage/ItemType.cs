namespace Abi_2.Stage
{
	// アイテムの種類
	public enum ItemType
	{
		/// <summary>
		/// Invalid is zero, so a default value means no item.
		/// </summary>
		Invalid = 0,
		Red,		// 赤アイテム
		Yellow,		// 黄アイテム
		Blue,		// 青アイテム
		Green,		// 緑アイテム
	}
}
