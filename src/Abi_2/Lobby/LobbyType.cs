namespace Abi_2.Lobby
{
	// ロビー状態
	public enum LobbyType
	{
		/// <summary>
		/// The values are set explicitly, so their numbers stay fixed.
		/// </summary>
		QuickMatch = 0,					// クイックマッチ
		CustomMatch = 1,				// カスタムマッチ
		CreateServer = 2,				// サーバー生成
		PrivateServer = 3,				// プライベートサーバー
		PrivateClient = 4,				// プライベートクライアント
	}
}
