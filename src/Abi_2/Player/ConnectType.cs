namespace Abi_2.Player
{
	// どういう状態でインスタンス化したのか
	public enum ConnectType
	{
		/// <summary>
		/// Invalid is the default value of the enum.
		/// </summary>
		Invalid,								// 最初はこの状態
		Server,									// サーバー
		Client,									// クライアント
	}
}
