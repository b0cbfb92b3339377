namespace Abi_2.StageSelect
{
	// 音楽停止用デリゲート
	internal delegate void CallBackStopJacket( int songIdx );
}
