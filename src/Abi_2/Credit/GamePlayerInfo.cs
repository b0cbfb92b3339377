/*
 * Holds one player's in-game statistics as an XNA GameComponent and owns that player's two
 * cursors. The constructor needs a GameInfoService in the game's services or it throws. It then
 * creates both cursors with a back-reference to this object, binds the first to the left stick and
 * the second to the right, and picks their screen regions from the player index and game mode.
 * SetVibration sends a left or right stick request to the matching motor of the optional Vibration
 * component.
 */
using System;
using Microsoft.Xna.Framework;

using Abi_2.Player;
using Abi_2.Utility;
using Abi_2.PlayGame;

namespace Abi_2.Credit
{
	// ゲーム中のプレイヤー情報管理システム
	// ステージ内で管理するものとする
	public class GamePlayerInfo :GameComponent
	{
		public int TotalScore { get; set; }	// トータルスコア
		public int TwoChainCount { get; set; }	// 2連鎖発射数
		public int ThreeChainCount { get; set; }	// 3連鎖発射数
		public int FourChainCount { get; set; }	// 4連鎖発射数
		public int PerCussionScore { get; set; } // 正面抜きスコア
		public int TotalEraceSEP { get; set; }	// 消したパネルの合計数
		private int maxss;
		public int MAXSS
		{
			get { return maxss; }
			// The setter only ever raises the value: assigning 3 and then 2 leaves 3, and any
			// value at or below the current one, which starts at 0, is ignored.
			set
			{
				// 大きい方のsuper漢chainを保持する
				if ( maxss < value )
				{
					maxss = value;
				}
			}
		}

		// カーソルの情報
        private CursorInfo[] cursors = new CursorInfo[2];

        public CursorInfo[] Cursors
        {
            get { return cursors; }
        }

		// 接続情報
		private PlayerInfo info;
		private PlayerIndex index;

        // 振動制御
        public VibrationComponent Vibration { get; set; }

		// 振動を行わせる
		public void SetVibration( CursorStick type, float level, int time )
		{
			// Does nothing while no vibration component has been assigned.
			if ( Vibration != null )
			{
				if ( type == CursorStick.Left )
				{
					Vibration.Set( MotorType.Left, level, time );
				}
				else
				{
					Vibration.Set( MotorType.Right, level, time );
				}
			}
		}

		// コンストラクタ
        public GamePlayerInfo( Game game, PlayerInfo info, PlayerIndex index )
            : base( game )
        {
            // サービスよりゲームモードを取得
            GameInfoService gameinfo = base.Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            if ( gameinfo == null )
            {
                throw new InvalidOperationException( "GameInfoServiceが見つかりません" );
            }

            // カーソル情報を生成
            cursors[0] = new CursorInfo();
            // info is dereferenced here, before it is stored in the field, so a null info throws
            // at this point.
            cursors[0].Player = info.Index;
            cursors[0].Playerinfo = this;

            cursors[1] = new CursorInfo();
            cursors[1].Player = info.Index;
            cursors[1].Playerinfo = this;

            cursors[0].Stick = CursorStick.Left;
            cursors[1].Stick = CursorStick.Right;

            // Player One gets Left/Right outside Multi mode and LeftUp/RightUp in Multi; every
            // other index gets the bottom regions whatever the mode.
            if ( index == PlayerIndex.One )
            {
                if(gameinfo.GameMode != GameMode.Multi){
                 	// P1
	                cursors[0].Range = CursorRange.Left;
	                cursors[1].Range = CursorRange.Right;
                }
                else{
	                cursors[0].Range = CursorRange.LeftUp;
	                cursors[1].Range = CursorRange.RightUp;
            	}
            }
            else 
            {
                // P2
                cursors[0].Range = CursorRange.LeftButtom;
                cursors[1].Range = CursorRange.RightButtom;
            }

            // プレイヤー情報を変更
            this.info = info;

            // 接続情報の変更
            this.index = index;
        }

        // 初期化
        public override void Initialize()
        {
            // Only TotalScore is reset here; the chain counts and the other statistics keep
            // whatever values they already hold.
            TotalScore = 0;

			// 親クラスの初期化
			base.Initialize();
        }

		// リソースを解放
		// ここでは何もしない
		// 外から指定してもらう
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		// 情報更新
		public override void Update( GameTime gameTime )
		{
			// 親クラスの更新
			base.Update( gameTime );
		}
	}
}
