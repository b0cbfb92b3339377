/*
 * Tracks which gamepad owns each of four player slots. On every Update it checks that slots
 * needing a signed-in profile still have one and a connected pad. EntryPlayer fills a slot from
 * the first pad pressing Start or A that no slot owns yet. CheckGamePadConnect first opens the
 * Guide sign-in pane; on a later failure it shows a message box instead, and choosing that box's
 * first button drops the sign-in requirement for every slot. The manager registers itself in
 * Game.Services and reads the box texts from GameInfoService.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2.Stage;
using Abi_2.PlayGame;
#endregion

namespace Abi_2.Player
{
	/// <summary>
	/// Data for one slot. Index is the pad assigned to it, which can differ from the slot number.
	/// TagName caches the gamertag found by GetGamerTag.
	/// </summary>
	public class PlayerInfo
	{
		public PlayerIndex Index;
		public string TagName;
		public bool NeedGamerTag;
		public bool NeedOnline;
		// PlayerGamerTag用
		public object Tag;

		public PlayerInfo(PlayerIndex index)
		{
			Index = index;
		}


	}

	/// <summary>
	/// PlayerIndexを基本にした
	/// プレイヤー管理のクラス
	/// </summary>
	public class PlayerManager : GameComponent
	{
		#region Field

		/// <summary>
		/// Set once the sign-in pane has been opened, so the next failing check shows the message
		/// box instead. It is cleared when no slot needs sign-in or when the box is answered.
		/// </summary>
		private bool showsigedindialog;

		/// <summary>
		/// Indexed by (int)PlayerIndex; a null entry means the slot is free.
		/// </summary>
		PlayerInfo[] playerlist = new PlayerInfo[4];

		#endregion

		#region Property

		public PlayerInfo[] PlayerInfo
		{
			get { return playerlist; }
		}
		#endregion

		#region Initialization

		public PlayerManager(Game game)
			: base(game)
		{
			Game.Services.AddService(typeof(PlayerManager), this);
			return;
		}


		#endregion

		#region DeInitialization
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#region Update and Draw

		public override void Update(GameTime gameTime)
		{
			CheckGamePadConnect();
			base.Update(gameTime);
		}
		#endregion


		/// <summary>
		/// プレイヤーを参加させる
		/// キー接続のプレイヤーマネージャと血が合って、
		/// 再登録は、ここではNGだとする
		/// </summary>
		/// <param name="index"></param>
		public bool EntryPlayer(PlayerIndex index, bool needsignedin)
		{
			// An occupied slot is left unchanged and reported as success.
			if (playerlist[(int)index] != null)
			{
				return true;
			}

			// Scans pads One to Four. For example, if pad Two presses A and no slot owns it, the
			// requested slot gets PlayerInfo(Two) even when the requested index is One.
			for(PlayerIndex i=0;(int)i<=(int)PlayerIndex.Four;i++)
			{
				// 未接続のプレイヤーを検出する
				GamePadState pad = GamePad.GetState(i);
				bool ismenu = pad.Buttons.Start == ButtonState.Pressed || GamePad.GetState(i).Buttons.A == ButtonState.Pressed ? true : false;
				if (ismenu == false)
				{
					continue;
				}

				// 検出したプレイヤーが、すでに参加してるかをチェック
				// 未接続の場合、nullになってるので、falseでみる
				bool isentry=true;
				// isentry becomes false when any slot already owns pad i; that pad is then skipped
				// and the scan moves on.
				for (int n = 0; n < playerlist.Length; n++)
				{
					if (playerlist[n] != null && playerlist[n].Index == i)
					{
						isentry = false;
					}
				}

				// プレイヤー参加
				if (isentry == true)
				{
					playerlist[(int)index] = new PlayerInfo(i);
					playerlist[(int)index].NeedGamerTag = needsignedin;
					return true;
				}
			}

			return false;
		}

		public void LeavePlayer(PlayerIndex index)
		{
			if (playerlist[(int)index] != null)
			{
				playerlist[(int)index] = null;
			}
		}


		// ゲームパッド接続状況をチェック
		public void CheckGamePadConnect()
		{
			// ガイド表示中はスキップ
			if (Guide.IsVisible)
			{
				return;
			}

			bool needsignedin = false;
			bool needonline = false;

			// サインインされてない接続があればサインインを促すメッセージを出す
			int checkpadidx = 0;
			// Only slots that fail the check and need a gamertag count here. checkpadidx ends as
			// the last such slot number plus one (slot Two, value 1, gives 2). needonline is set
			// if any of those slots requires online.
			for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++ )
			{
				if (playerlist[(int)i] != null)
				{
					if (CheckGamePadConnect(i) == false)
					{
						if (playerlist[(int)i].NeedGamerTag == true)
						{
							checkpadidx = (int)(i + 1);
							needsignedin = true;
							if (playerlist[(int)i].NeedOnline == true)
							{
								needonline = true;
							}
						}
					}
				}
			}

			if (needsignedin == true)
			{
				// checkpadidx is passed to ShowSignIn as its pane count. The pane opens only while
				// the flag is clear; a later failure, or a checkpadidx of 3, takes the message-box
				// path.
				if (checkpadidx != (int)PlayerIndex.Four && showsigedindialog == false)
				{
					Guide.ShowSignIn(checkpadidx, needonline);
					showsigedindialog = true;
				}
				else
				{
					GameInfoService gameinfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
					if (gameinfo == null)
					{
						throw new InvalidOperationException("GameInfoServiceが見つかりません");
					}
					// Title, message and the two button labels come from the GameInfoService text
					// list; the callback acts only on button 0, labelled with error3.
					string title = gameinfo.TextList["error2"];
					string message = gameinfo.TextList["error6"];
					string[] buttons = {
								gameinfo.TextList["error3"],
								gameinfo.TextList["error4"]
										 };
					Guide.BeginShowMessageBox(
						title,
						message,
						buttons,
						0,
						MessageBoxIcon.Alert,
						CallbackAlertMessageBox,
						null);
				}
			}
			else
			{
				showsigedindialog = false;
			}
		}

		void CallbackAlertMessageBox(IAsyncResult result)
		{
			int? returnvar = Guide.EndShowMessageBox(result);

			// Button 0 clears NeedGamerTag on every occupied slot but keeps the entries, so later
			// checks pass without a profile. Any other answer, or a cancel (null), changes nothing
			// and the prompt returns on the next failing check.
			if (returnvar != null && returnvar == 0)
			{
				// INo通信でプレイしてくれるので、今までのplayerの参加情報を
				// 削除しなくて良いようにしてみる。
				for (int i = 0; i < playerlist.Length; i++)
				{
					if (playerlist[i] != null)
					{
						playerlist[i].NeedGamerTag = false;
					}
				}
			}

			showsigedindialog = false;
		}

		// ゲームパッドの接続状況をチェックする
		public bool CheckGamePadConnect(PlayerIndex index)
		{
			// Fails, in this order, on an empty slot, a missing required profile, or a
			// disconnected pad; the pad tested is the slot's stored Index.
			if (playerlist[(int)index] == null)
			{
				return false;
			}

			// UserのIDを持ってこないと認証されないプレイヤーのタグがあるかを確認する
			if (playerlist[(int)index].NeedGamerTag == true && GetGamerTag(index) == null)
			{
				return false;
			}

			// プレイヤーが接続中かを確認する
			if (GamePad.GetState(playerlist[(int)index].Index).IsConnected == false)
			{
				return false;
			}

			return true;
		}

		public SignedInGamer GetGamerTag(PlayerIndex index)
		{
			SignedInGamer gamer = null;

			if (playerlist[(int)index] == null)
			{
				return null;
			}

			// A slot that does not need a gamertag always yields null, even when a profile is
			// signed in on its pad.
			if (playerlist[(int)index].NeedGamerTag == true)
			{
				// サインイン中のゲーマタグ
				for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
				{
					// Matches on the slot's pad index, not the slot number, and copies the
					// gamertag into TagName when it differs.
					if (SignedInGamer.SignedInGamers[i] != null && SignedInGamer.SignedInGamers[i].PlayerIndex == playerlist[(int)index].Index)
					{
						gamer = SignedInGamer.SignedInGamers[i];

						if (playerlist[(int)index].TagName != gamer.Gamertag)
						{
							playerlist[(int)index].TagName = gamer.Gamertag;
						}
						break;
					}
				}
			}

			return gamer;
		}

	}
}
