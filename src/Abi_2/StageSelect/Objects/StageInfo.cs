#region Using
using Abi_2_Library.Stage;
using Hound.Text;
#endregion

namespace Abi_2.StageSelect.Objects
{
	/// <summary>
	/// ステージ情報クラス
	/// </summary>
	class StageInfo
	{
		/// <summary>
		/// ファイル名を取得
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// ステージ情報を取得
		/// </summary>
		public StageData StageData { get; private set; }
		
		/// <summary>
		/// 説明文を取得
		/// </summary>
		public string Profile { get; private set; }

		/// <summary>
		/// 有効かどうかを設定する
		/// </summary>
		public bool Enable { get; set; }

		/// <summary>
		/// 演奏したかどうかを設定する
		/// </summary>
		public bool Played { get; set; }

		/// <summary>
		/// 表示文字リストを指定して、ステージ情報クラスの初期化を行う
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <param name="stageData">ステージ情報</param>
		/// <param name="textList">表示文字リスト</param>
		public StageInfo(string fileName, StageData stageData, LocalizedTextDictionary textList)
		{
			this.FileName = fileName;
			this.StageData = stageData;
			// StageData.Profile is a key into the localized text, and the displayed description is
			// resolved once at construction.
			this.Profile = textList[StageData.Profile];

			// Every stage starts out disabled and unplayed, and the caller has to enable it.
			this.Enable = false;
			this.Played = false;
		}
	}
}
