/*
 * Runs the screen where player one, already registered with PlayerManager, waits for a second pad
 * to join before stage select. Initialize fetches the shared services, loads parameters and UI
 * data, builds the child components and routes GamePadEvent callbacks to the four event handlers.
 * On the first Update it checks player one's pad and clears any player two. The handlers and the
 * first-update check request a transition through ChangeTitleScene or ChangeStageSelectScene,
 * which start a fade-out. Update switches scene once the fade ends. The field nextscene is the
 * shared state: once it is set, every handler returns early, so only the first request takes
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Scene;
using Hound.UI;
using Hound.Audio;
using Abi_2.ControllerSelect.Objects;
using Abi_2.Player;
using Abi_2.PlayGame;
using Abi_2.StageSelect;
using Abi_2.Title;
using Abi_2.Utility;
using Abi_2_Library.Menu;

namespace Abi_2.ControllerSelect
{
    public class ControllerSelectScene : Scene
    {
		ContentManager content;
		GameInfoService gameInfo;
		AudioManager audioManager;
		ControllerSelectParameters parameters;

		FadeComponent fade;
		NotesBgComponent gradationBg;


		GamePadEvent gamePadEvent;
		PlayerWindow onePlayerWnd;
		PlayerWindow twoPlayerWnd;
		ControllerList controllerList;
		Etc etc;

		PlayerManager playerManager;

		Scene nextscene = null;
		bool firstUpdate = true;

		UIManager uimanager;
		UIData uidata;
		UISceneAdapter buttonA;
		UISceneAdapter buttonB;

        public ControllerSelectScene(SceneManager manager) :base(manager)
        {
        }
        
        protected override void Initialize()
        {
			this.content = new ContentManager(base.Game.Services,
				base.Game.Content.RootDirectory);
			// Each of the three services must already be registered with the game; a missing one
			// throws here rather than surfacing later as a null reference inside an event handler.
			this.gameInfo = base.Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
			if (this.gameInfo == null)
			{
				throw new System.Exception("ゲームの進行管理が取得できませんでした。");
			}
			this.audioManager = base.Game.Services.GetService(typeof(AudioManager)) as AudioManager;
			if (this.audioManager == null)
			{
				throw new System.Exception("オーディオマネージャが取得できませんでした。");
			}
			this.playerManager = (base.Game.Services.GetService(
				typeof(PlayerManager)) as PlayerManager);
			if (this.playerManager == null)
			{
				throw new Exception("プレイヤーマネージャの取得に失敗しました。");
			}
			this.parameters = content.Load<ControllerSelectParameters>("ControllerSelect/Param/Parameters");
			this.gamePadEvent = new GamePadEvent(base.Game);
			// Each callback receives the PlayerIndex of the pad that raised the event, and the
			// handlers compare it with the pads registered in PlayerManager.
			this.gamePadEvent.EventFuncPushAorStart = new GamePadEvent.EventFunc(this.EventPushAorStart);
			this.gamePadEvent.EventFuncPushB = new GamePadEvent.EventFunc(this.EventPushB);
			this.gamePadEvent.EventFuncPushBack = new GamePadEvent.EventFunc(this.EventPushBack);
			this.gamePadEvent.EventFuncDisconnect = new GamePadEvent.EventFunc(this.EventDisconnect);
			base.Components.Add(gamePadEvent);
			this.gradationBg = new NotesBgComponent(base.Game, false, 128F);
			base.Components.Add(this.gradationBg);
			this.onePlayerWnd = new PlayerWindow(base.Game,
				PlayerIndex.One);
			this.twoPlayerWnd = new PlayerWindow(base.Game,
				PlayerIndex.Two);
			base.Components.Add(this.onePlayerWnd);
			base.Components.Add(this.twoPlayerWnd);
			this.controllerList = new ControllerList(base.Game);
			base.Components.Add(this.controllerList);
			this.etc = new Etc(base.Game);
			base.Components.Add(this.etc);
			// UIマネージャ
			this.uimanager = new UIManager(base.Game);
			base.Components.Add(uimanager);
			this.uidata = this.content.Load<UIData>(
				"UI/ControllerSelectUI");
			uidata.TextList = gameInfo.TextList;
			// ButtonB is tied to player one's pad alone, and ButtonA to the other three pads. This
			// reads PlayerInfo[0].Index, so player one must be registered before Initialize runs.
			this.buttonA = new UISceneAdapter((NodeData)uidata.Scenes["ButtonA"]);
			this.buttonB = new UISceneAdapter((NodeData)uidata.Scenes["ButtonB"]);
			this.buttonB.PlayerCount = 1;
			this.buttonB.PadIndexs[0] = this.playerManager.PlayerInfo[0].Index;
			this.buttonA.PlayerCount = 3;
			int n = 0;
			// Fills ButtonA's pads by skipping player one's pad. For example, if player one holds
			// pad Two, PadIndexs becomes One, Three, Four, and n ends at 3, matching PlayerCount.
			for (int i = 0; i < 4; i++)
			{
				if (i != (int)this.playerManager.PlayerInfo[0].Index)
					this.buttonA.PadIndexs[n++] = (PlayerIndex)i;
			}

			this.uimanager.AddTask(this.buttonB);
			this.uimanager.AddTask(this.buttonA);

			this.fade = new FadeComponent(base.Game);
			base.Components.Add(this.fade);
        }

		/// <summary>
		/// Releases the components in the reverse of their creation order and unloads the scene's
		/// own content manager last, so parameters and UI data loaded through it stay valid until
		/// then.
		/// </summary>
		protected override void Dispose()
		{
			if (this.fade != null) {
				this.Components.Remove(this.fade);
				this.fade.Dispose();
				this.fade = null;
			}
			if (this.etc != null)
			{
				this.Components.Remove(this.etc);
				this.etc.Dispose();
				this.etc = null;
			}
			if (this.controllerList != null)
			{
				this.controllerList.Dispose();
				this.controllerList = null;
			}
			if (this.twoPlayerWnd != null)
			{
				this.Components.Remove(this.twoPlayerWnd);
				this.twoPlayerWnd.Dispose();
				this.twoPlayerWnd = null;
			}
			if (this.onePlayerWnd != null)
			{
				this.Components.Remove(this.onePlayerWnd);
				this.onePlayerWnd.Dispose();
				this.onePlayerWnd = null;
			}
			if (this.gradationBg != null) {
				this.Components.Remove(this.gradationBg);
				this.gradationBg.Dispose();
				this.gradationBg = null;
			}
			if (this.gamePadEvent != null) {
				this.Components.Remove(this.gamePadEvent);
				this.gamePadEvent.Dispose();
				this.gamePadEvent = null;
			}
			if (this.content != null) {
				this.content.Unload();
				this.content.Dispose();
				this.content = null;
			}
		}

		protected override void Update(GameTime gametime)
		{
			// Xboxガイドが表示されていたらアップデートは行わない
			if (Guide.IsVisible) {
				return;
			}

			// Runs once. If player one is missing or the pad is unplugged, a return to title is
			// queued. Player two is cleared in every case, so the scene always starts with only
			// player one assigned.
			if (this.firstUpdate)
			{
				this.firstUpdate = false;
				if (this.playerManager.PlayerInfo[0] == null
					|| Microsoft.Xna.Framework.Input.GamePad.GetState(
					this.playerManager.PlayerInfo[0].Index).IsConnected == false)
				{
					ChangeTitleScene();
				}
				this.playerManager.LeavePlayer(PlayerIndex.Two);
			}
			// フェード処理が終了し、遷移先のシーンが存在すれば切り替える
			if (this.fade.IsFade == false && this.nextscene != null)
			{
				SceneManager.ChangeScene(this.nextscene);
			}
		}

		protected override void Draw(GameTime gametime)
		{
		}



		#region Scene切り替え処理
		/// <summary>
		/// Only the first transition request is kept. The fade-out begins now, and Update performs
		/// the actual switch after IsFade turns false.
		/// </summary>
		private void ChangeTitleScene()
		{
			if (this.nextscene == null)
			{
				this.fade.FadeType = FadeType.FadeOut;
				this.nextscene = new TitleScene(base.SceneManager);
			}
		}

		private void ChangeStageSelectScene()
		{
			if (this.nextscene == null) {
				this.fade.FadeType = FadeType.FadeOut;
				this.nextscene = new StageSelectScene(base.SceneManager, false);
			}
		}
		#endregion

		#region イベント処理
		/// <summary>
		/// A or Start from any pad other than player one's tries to make that pad player two. On
		/// success the windows are refreshed and stage select is queued.
		/// </summary>
		private void EventPushAorStart(PlayerIndex plyIndex)
		{
			if (this.nextscene != null)
			{
				return;
			}
			if (plyIndex == this.playerManager.PlayerInfo[0].Index)
			{
				// プレイヤー1はスルー
				return;
			}
			this.audioManager.PlaySE("Common", parameters.SE_Decide);
			// プレイヤー2のコントローラ処理を行う
			if (this.playerManager.PlayerInfo[1] == null
				|| this.playerManager.PlayerInfo[1].Index != plyIndex)
			{
				// プレイヤーを再度アサインする
				this.playerManager.LeavePlayer(PlayerIndex.Two);
				// When EntryPlayer returns false the pad stays unassigned, and the scene remains
				// open for another try.
				if (this.playerManager.EntryPlayer(
					PlayerIndex.Two, false))
				{
					// ウィンドウの状態を切り替える
					this.onePlayerWnd.ChangePlayerAssign();
					this.twoPlayerWnd.ChangePlayerAssign();
					this.controllerList.ChangePlayerAssign();

					ChangeStageSelectScene();
				}
			}
		}

		/// <summary>
		/// B from player one cancels back to title. From the current player two's pad it unassigns
		/// that player. Other pads are ignored.
		/// </summary>
		private void EventPushB(PlayerIndex plyIndex)
		{
			if (this.nextscene != null)
			{
				return;
			}
			if (plyIndex == this.playerManager.PlayerInfo[0].Index)
			{
				// プレイヤー1はタイトルへ
				this.audioManager.PlaySE("Common", parameters.SE_Cancel);
				ChangeTitleScene();
				return;
			}
			if (this.playerManager.PlayerInfo[1] != null
				&& this.playerManager.PlayerInfo[1].Index == plyIndex)
			{
				// プレイヤーの情報を削除する
				this.audioManager.PlaySE("Common", parameters.SE_Cancel);
				this.playerManager.LeavePlayer(PlayerIndex.Two);
			}
		}

		/// <summary>
		/// Back matters only for player one; Back from any other pad does nothing.
		/// </summary>
		private void EventPushBack(PlayerIndex plyIndex)
		{
			if (this.nextscene != null)
			{
				return;
			}
			if (plyIndex == this.playerManager.PlayerInfo[0].Index)
			{
				// プレイヤー1はタイトルへ
				this.audioManager.PlaySE("Common", parameters.SE_Cancel);
				ChangeTitleScene();
				return;
			}
		}

		/// <summary>
		/// A disconnect is handled like B. Losing player one's pad returns to title, and losing
		/// player two's pad frees that slot.
		/// </summary>
		private void EventDisconnect(PlayerIndex plyIndex)
		{
			if (this.nextscene != null)
			{
				return;
			}
			if (plyIndex == this.playerManager.PlayerInfo[0].Index)
			{
				// プレイヤー1はタイトルへ
				this.audioManager.PlaySE("Common", parameters.SE_Cancel);
				ChangeTitleScene();
				return;
			}
			if (this.playerManager.PlayerInfo[1] != null
				&& this.playerManager.PlayerInfo[1].Index == plyIndex)
			{
				// プレイヤーの情報を削除する
				this.audioManager.PlaySE("Common", parameters.SE_Cancel);
				this.playerManager.LeavePlayer(PlayerIndex.Two);
			}
		}
		#endregion
    }
}
