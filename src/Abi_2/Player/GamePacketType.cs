/*
 * Network message kinds; values 0 to 17 are explicit, and the last three continue implicitly at
 * 18, 19 and 20.
 */
namespace Abi_2.Player
{
	public enum GamePacketType
	{
		RequestOpenStage = 0,
		SendOpenStage = 1,
		AvatarData = 2,
		ChangeSong = 3,
		SelectSong = 4,
		SetPause = 5,
		SetReset = 6,
		NewGame = 7,
		QuitGame = 8,
		SetReady = 9,
		EracePanel = 10,
		EraceScorePanel = 11,
		SyncGauge = 12,
		ItemGet = 13,
		ItemUse = 14,
		EndGame = 15,
		SyncScore = 16,
		SyncTotalScore = 17,
		Discconect,
		GotoSelect,
		RetryGame,
	}
}
