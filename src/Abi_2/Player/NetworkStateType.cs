namespace Abi_2.Player
{
	/// <summary>
	/// GamerTagError is a separate failure from the general Error state.
	/// </summary>
	public enum NetworkStateType
	{
		Initial,								// 初期化前
		Lobby,									// ロビー
		GameStartWait,							// シンクロ
		PlayGame,								// プレイ中
		Result,									// リザルト中
		Cleanup,								// クリーンアップ
		Disconnect,								// ゲーム強制終了
		Error,									// エラー
		GamerTagError,							// ゲーマータグからのプレイヤー情報取得失敗
	}
}
