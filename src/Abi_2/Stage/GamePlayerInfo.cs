/*
 * Tracks one player's per-stage results (score, chain counts, a running maximum and four
 * track-power lanes), along with the player's two stick cursors and a single held item. The
 * constructor needs a GameInfoService registered on the game. It sets up cursors and input only
 * when a PlayerInfo is given; without one, Update never polls the gamepad. An item is assigned
 * through Item, which loads its time limit from the stage's common data. Update then fires the
 * item on a face button, applies its effect through the stage, and counts the limit down until the
 * item is cleared. Reset zeroes all of this between plays.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Abi_2.Player;
using Abi_2.PlayGame;
using Abi_2.Utility;

namespace Abi_2.Stage
{
	public class GamePlayerInfo : GameComponent
	{
		PlayerInfo info;
		PlayerIndex index;
		Stage stage;
		public int TotalScore { get; set; }
		public int TwoChainCount { get; set; }
		public int ThreeChainCount { get; set; }
		public int FourChainCount { get; set; }

		public int PerCussionScore { get; set; }

		public int CatchSepCount { get; set; }

        public int TotalEraceSEP { get; set; }

        /// <summary>
        /// The setter only ever raises the value: assigning 5 after 8 leaves 8. For that reason
        /// Reset writes the backing field directly to bring it back to zero.
        /// </summary>
        public int MAXSS
        {
            get
            {
                return maxss;
            }
            set
            {
                if (maxss < value)
                {
                    maxss = value;
                }
            }
        }
        int maxss;

		//Beatまで到達できなかったに対するスコア
		public int TimeBonus { get; set; }
		/// <summary>
		/// Index 0 follows the left stick and index 1 the right stick; both stay null when the
		/// constructor gets no PlayerInfo.
		/// </summary>
		CursorInfo[] cursors = new CursorInfo[2];
		public CursorInfo[] Cursors
		{
			get
			{
				return this.cursors;
			}
		}

		int[] trackpower = new int[4];
		public int[] TrackPower
		{
			get
			{
				return this.trackpower;
			}
		}
		public VibrationComponent Vibration{set;get;}

		ItemType activeitem;
		bool useitem;
		int itemlimittime;

		public ItemType Item
		{
			get { return activeitem; }
			set { 
				this.activeitem = value;
				// Indexes the stage's item time table by the enum value minus one. It also clears
				// useitem, so a newly assigned item waits for a button press before Update starts
				// its countdown.
				this.itemlimittime = stage.CommonData.itemtimetable[(int)activeitem-1];
				this.useitem = false;
				stage.AudioManager.PlaySE("Common", "SE_36_Touch3");
			}
		}
		public bool IsUseItem
		{
			get { return useitem; }
			set { useitem = value; }
		}
		public int ItemLimitTime { get { return itemlimittime; } }

		public GamePlayerInfo(Game game, PlayerInfo info, PlayerIndex index, Stage stage)
			: base(game)
		{
			GameInfoService gameinfo = base.Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
			if (gameinfo == null)
			{
				throw new InvalidOperationException("GameInfoServiceが見つかりません");
			}
			if(info!=null)
			{
				cursors[0] = new CursorInfo();
				cursors[0].Player = info.Index;
				cursors[0].Playerinfo = this;
				cursors[1] = new CursorInfo();
				cursors[1].Player = info.Index;
				cursors[1].Playerinfo = this;
				cursors[0].Stick = CursorStick.Left;
				cursors[1].Stick = CursorStick.Right;

				// Player One takes the left and right halves outside Multi mode and the upper
				// corners in Multi mode; every other index takes the bottom corners.
				if (index == PlayerIndex.One)
				{
					if (gameinfo.GameMode != GameMode.Multi)
					{
						cursors[0].Range = CursorRange.Left;
						cursors[1].Range = CursorRange.Right;
					}
					else
					{
						cursors[0].Range = CursorRange.LeftUp;
						cursors[1].Range = CursorRange.RightUp;
					}
				}
				else
				{
					cursors[0].Range = CursorRange.LeftButtom;
					cursors[1].Range = CursorRange.RightButtom;
				}
				this.info = info;
			}
			this.stage = stage;
			this.index = index;
		}
		public override void Initialize()
		{
			TotalScore = 0;
			base.Initialize();
		}

		public void Reset()
		{
			TotalScore = 0;
            maxss = 0;
            TotalEraceSEP = 0;
			PerCussionScore = 0;
			TwoChainCount = 0;
			ThreeChainCount = 0;
			FourChainCount = 0;
			this.activeitem = ItemType.Invalid;
			this.useitem = false;
			this.itemlimittime = 0;
			CatchSepCount = 0;
			for (int i = 0; i < this.trackpower.Length; i++)
			{
				trackpower[i] = 0;
			}
		}

		/// <summary>
		/// リソースを開放する
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}



		/// <summary>
		/// プレイヤー情報を更新する
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (info != null)
			{
				// Polls the pad only while an item is held and not yet fired, so holding a button
				// after firing does not trigger the item again.
				if (this.activeitem != ItemType.Invalid && !this.useitem)
				{
					GamePadState pad = GamePad.GetState(info.Index);
					if ((pad.Buttons.A == ButtonState.Pressed)||
						(pad.Buttons.B == ButtonState.Pressed)||
						(pad.Buttons.X == ButtonState.Pressed)||
						(pad.Buttons.Y == ButtonState.Pressed)
						)
					{
						this.IsUseItem = true;
						stage.AudioManager.PlaySE("Common", "SE_00_Decide_re");
						if (stage.Network != null)
						{
							stage.Network.SendItemUse();
						}
						switch (activeitem)
						{
							//やけど
							case ItemType.Yellow:stage.UseYellowItem(); break;
							//ドレイン
							case ItemType.Green: 
								for (int i = 0; i < stage.TrackPower.Length; i++)
								{
									// Uses integer halving: an opponent lane of 7 adds 3 to the
									// stage's lane and is then cut to 3, so the odd unit goes to
									// neither side.
									stage.TrackPower[i] += stage.PlayerList[1].TrackPower[i] / 2;
								}
								for (int i = 0; i < stage.PlayerList[1].TrackPower.Length; i++)
								{
									stage.PlayerList[1].TrackPower[i] /= 2;
								}
								break;
						}

					}
				}
			}
			// Counts down in whole milliseconds of elapsed game time. Once the limit reaches zero
			// or below, the item and its used flag are cleared so that a new item can be assigned.
			if ((this.useitem)&&(this.itemlimittime>0))
			{
				this.itemlimittime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
				if (this.itemlimittime <= 0)
				{
					this.itemlimittime = 0;
					this.useitem = false;
					this.activeitem = ItemType.Invalid;
				}
			}
			base.Update(gameTime);
		}

		public void SetVibration(CursorStick type, float level, int time)
		{
			if (Vibration != null)
			{
				// Any stick value other than Left drives the right motor.
				if (type == CursorStick.Left)
				{
					Vibration.Set(MotorType.Left, level, time);
				}
				else
				{
					Vibration.Set(MotorType.Right, level, time);
				}
			}
		}
	}
}
