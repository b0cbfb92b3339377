/*
 * Runs the title screen and its menus, then hands control to the scene the player picks. On first
 * activation it fetches the audio, storage, player and game-info services, loads localized text
 * and the "UI/TitleMenu" description, wraps the named screens in adapters, links the set that
 * matches the trial state and wires button events to handlers. Most handlers play a sound, set a
 * game mode, start a fade-out and store a next scene. Update waits for that fade to end, then
 * switches to the stored scene or exits the game. Pressing start enters player one and pins every
 * menu to that pad; going back or unlocking makes player one leave.
 */
#region Using Section
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2.Player;
using Abi_2.PlayGame;
using Abi_2.StageSelect;
using Abi_2.Lobby;
using Abi_2.Ranking;
using Abi_2.ControllerSelect;
using Abi_2.Utility;
using Abi_2.Help;
using Hound.UI;
using Hound.Scene;
using Hound.Utility;
using Hound.Text;
using Hound.Audio;

#endregion

namespace Abi_2.Title
{
	/// <summary>
	/// タイトルシーンクラス
	/// </summary>
	public class TitleScene : Scene
	{
		#region Field Region
		/// <summary>
		/// Shared game state: its return flag picks the first screen, and its stage fields are
		/// reset in Initialize before any mode starts.
		/// </summary>
		GameInfoService GameInfo;

		/// <summary>
		/// Hosts the UI screens as tasks; it is created in Initialize, added to this scene's
		/// components and removed again in Dispose.
		/// </summary>
		UIManager uimanager;
		/// <summary>
		/// Loaded from "UI/TitleMenu"; its Scenes dictionary supplies every screen by name, and it
		/// is disposed in Dispose.
		/// </summary>
		UIData uidata;
		AudioManager audioManager;
		StorageManager storage;

		/// <summary>
		/// Wraps "TitleBG" and is the first task added, ahead of whichever menu screen opens.
		/// </summary>
		UISceneAdapter BackScene;


		// シーン
		UISceneAdapter TitleMenuScene,//メニュー
					   TitleMenuTrialScene,//メニュー(体験版)
					   PressStartScene,//スタートボタンを押してください

					   MultiPlayerScene,//マルチプレイ
					   MultiPlayerTrialScene,//マルチプレイ(体験版)
					   XboxLiveScene;//オンラインプレイ

		/// <summary>
		/// Wraps "LoginError"; it is linked and gets a pinned pad here, but no button handlers are
		/// attached to it.
		/// </summary>
		UISceneAdapter LoginErrorScene;

		/// <summary>
		/// A private ContentManager, so Unload in Dispose releases only the assets this scene
		/// loaded.
		/// </summary>
		ContentManager Content;

		/// <summary>
		/// Gates every transition: handlers switch it to FadeOut, and Update acts on nextscene or
		/// the exit flag only once IsFade is false.
		/// </summary>
		FadeComponent fade;
		NotesBgComponent backGround;

		// 次のシーン
		Scene nextscene;
		/// <summary>
		/// Loaded once in Initialize and handed to uidata so the UI screens can look up their
		/// labels.
		/// </summary>
		LocalizedTextDictionary TextList;//テキストリスト
		#endregion


		#region Constructor Region

		/// <summary>
		/// タイトルシーンの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="manager">シーンマネージャ</param>
		public TitleScene( SceneManager manager )
			: base( manager )
		{
		}

		#endregion

		#region Method Region
		/// <summary>
		/// このシーンが初めてアクティブになったときに呼び出されます。
		/// </summary>
		protected override void Initialize()
		{
			// Each required service is checked as soon as it is fetched, so a missing registration
			// fails when the scene starts rather than later inside a button handler.
			this.audioManager = this.Game.Services.GetService( typeof( AudioManager ) ) as AudioManager;
			if( null == audioManager )
			{
				throw new Exception( "オーディオマネージャが取得できませんでした。" );
			}

			// ストレージマネージャを取得
			this.storage = this.Game.Services.GetService( typeof( StorageManager ) ) as StorageManager;
			if( null == storage )
			{
				throw new Exception( "ストレージマネージャが取得できませんでした。" );
			}

			// プレイヤーマネージャを取得
			PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
			if( null == pm )
			{
				throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
			}

			// ゲーム情報を取得
			GameInfo = this.Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;

			// This manager uses the game's root directory, so asset paths such as "Text/Textlist"
			// resolve the same way as for the game's own Content.
			Content = new ContentManager(this.Game.Services);
			Content.RootDirectory = this.Game.Content.RootDirectory;

			// 背景追加--処理落ち--
			backGround = new NotesBgComponent( this.Game, true, 1280.0f );
			this.Components.Add( backGround );

			//-UI--
			uimanager = new UIManager(Game);
			Components.Add(uimanager);

			//テキストデータ読み込み
			TextList = Content.Load<LocalizedTextDictionary>("Text/Textlist");

			uidata = Content.Load<UIData>("UI/TitleMenu");

			// The dictionary is attached before any adapter is built from uidata.
			uidata.TextList = TextList; //テキスト読み込みように作った辞書

			BackScene = new UISceneAdapter(uidata.Scenes["TitleBG"]);


			// シーンの用意
			TitleMenuScene = new UISceneAdapter( uidata.Scenes["MainMenu"] );// メニュー
			TitleMenuTrialScene = new UISceneAdapter( uidata.Scenes["MainMenuTrial"] );// メニュー(体験版)
			PressStartScene = new UISceneAdapter( uidata.Scenes["PressStart"] );// スタート

			MultiPlayerScene = new UISceneAdapter( uidata.Scenes["MultiPlayer"] );// マルチプレイ選択
			MultiPlayerTrialScene = new UISceneAdapter( uidata.Scenes["MultiPlayerTrial"] );// マルチプレイ選択(体験版)
			XboxLiveScene = new UISceneAdapter( uidata.Scenes["XboxLive"] );// オンラインプレイ選択

			// After this the trial menu's node is renamed "MainMenu", so links aimed at "MainMenu"
			// reach whichever menu variant was linked.
			LoginErrorScene = new UISceneAdapter( uidata.Scenes["LoginError"] );// ログインエラー

			// 使いまわしてるは"体験版"の方は名前を変更して保存してるので。
			this.TitleMenuTrialScene.NodeData.Name = "MainMenu";

			//-背景ほかもろもろをセット-

			uimanager.AddTask(this.BackScene);
			// Coming back from an online flow opens the online menu directly and clears the flag,
			// so the next visit starts at PressStart again. Otherwise players one and two both
			// leave, and entry starts fresh.
			if( !this.GameInfo.IsReturnXboxLiveScene )
			{
				uimanager.AddTask(this.PressStartScene);

				pm.LeavePlayer(PlayerIndex.One);
				pm.LeavePlayer( PlayerIndex.Two );
			}
			else
			{
				uimanager.AddTask( this.XboxLiveScene );
				this.GameInfo.IsReturnXboxLiveScene = false;

				// On the return path start is not pressed again, so player one's pad from
				// PlayerInfo[0] is pinned to the menus here.
				this.SetScenePadIndexs( pm.PlayerInfo[ 0 ].Index );
			}

			// PressStartScene はプレイヤー四人で見れる
			PressStartScene.PlayerCount = 4;

			// PressStart takes input from all four pads, so any controller can press start and
			// become player one.
			PressStartScene.PadIndexs[0] = PlayerIndex.One;
			PressStartScene.PadIndexs[1] = PlayerIndex.Two;
			PressStartScene.PadIndexs[2] = PlayerIndex.Three;
			PressStartScene.PadIndexs[3] = PlayerIndex.Four;

			// 最初から中身入りシーンを生成してくれる
			UISceneAdapter.SetLinkScene( this.PressStartScene );

			// 体験版モードかどうかで登録するシーンを替える
			if( Guide.IsTrialMode )
			{
				// Only the variant matching the current trial state is linked; in trial mode
				// XboxLiveScene and LoginErrorScene are not linked at all. isStartTrial records
				// that the session began as a trial so that Update can notice a later purchase.
				UISceneAdapter.SetLinkScene( this.TitleMenuTrialScene );
				UISceneAdapter.SetLinkScene( this.MultiPlayerTrialScene );

				this.isStartTrial = true;
			}
			else
			{
				UISceneAdapter.SetLinkScene( this.TitleMenuScene );
				UISceneAdapter.SetLinkScene( this.MultiPlayerScene );
				UISceneAdapter.SetLinkScene( this.XboxLiveScene );
				UISceneAdapter.SetLinkScene( this.LoginErrorScene );
			}

			//-シーン作成-
			//スタート
			this.PressStartButton = this.PressStartScene.Adapters["String"] as UIButtonNodeAdapter;

			//戻るボタンシーン
			this.MeinMenuBackButton = this.TitleMenuTrialScene.Adapters[ "Back" ] as UIButtonNodeAdapter; //--戻るボタンのアダプタ取得
			// Both back buttons are routed to the same handler.
			this.MeinMenuTrialBackButton = this.TitleMenuScene.Adapters[ "Back" ] as UIButtonNodeAdapter; //--戻るボタンのアダプタ取得


			// スタートに入るとき
			PressStartButton.PushEvent += new UIButtonCallBack( PressStartButton_PushEvent );
			// The push-end handler flags player one to fetch a gamer tag on every press. Unlike
			// the push handler, it does not check the press type.
			PressStartButton.PushEndEvent += new UIButtonCallBack( PressStartButton_PushEndEvent );

			// メニューに「戻る」を押したとき
			this.MeinMenuBackButton.PushEvent += new UIButtonCallBack( this.MeinMenuBackButton_PushEvent );

			//メインメニュー
			((UIButtonNodeAdapter)this.TitleMenuScene.Adapters["ReturnToArcade"]).PushEvent += new UIButtonCallBack( TitleScene_PushEvent );

			((UIButtonNodeAdapter)this.TitleMenuScene.Adapters["SinglePlayer"]).PushEvent += new UIButtonCallBack( SinglePlayer_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuScene.Adapters["MultiPlayer"]).PushEvent += new UIButtonCallBack( this.OnlyDecideSE_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuScene.Adapters["Free"]).PushEvent += new UIButtonCallBack( this.Free_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuScene.Adapters["LeaderBoards"]).PushEvent += new UIButtonCallBack( LeaderBoards_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuScene.Adapters["Help"]).PushEvent += new UIButtonCallBack( this.Help_PushEvent );

			// メニューに「戻る」を押したとき
			this.MeinMenuTrialBackButton.PushEvent += new UIButtonCallBack( this.MeinMenuBackButton_PushEvent );

			//体験版メインメニュー
			((UIButtonNodeAdapter)this.TitleMenuTrialScene.Adapters["SinglePlayer"]).PushEvent += new UIButtonCallBack( SinglePlayer_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuTrialScene.Adapters["MultiPlayer"]).PushEvent += new UIButtonCallBack( OnlyDecideSE_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuTrialScene.Adapters["Free"]).PushEvent			+= new UIButtonCallBack( this.Free_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuTrialScene.Adapters["Help"]).PushEvent			+= new UIButtonCallBack( this.Help_PushEvent );
			((UIButtonNodeAdapter)this.TitleMenuTrialScene.Adapters["Unlock"]).PushEndEvent		+= new UIButtonCallBack( Unlock_PushEvent );

			((UIButtonNodeAdapter)this.TitleMenuTrialScene.Adapters["ReturnToArcade"]).PushEvent+= new UIButtonCallBack( TitleScene_PushEvent );

			//マルチプレイヤーメニュー
			((UIButtonNodeAdapter)this.MultiPlayerScene.Adapters["LocalGame"]).PushEvent += new UIButtonCallBack(LocalGame_PushEvent);
			((UIButtonNodeAdapter)this.MultiPlayerTrialScene.Adapters["LocalGame"]).PushEvent += new UIButtonCallBack(LocalGame_PushEvent);
			((UIButtonNodeAdapter)this.MultiPlayerScene.Adapters["XboxLive"]).PushEvent += new UIButtonCallBack(OnlyDecideSE_PushEvent);

			((UIButtonNodeAdapter)this.XboxLiveScene.Adapters["QuickMatch"]).PushEvent	+= new UIButtonCallBack(XboxLiveQuickMatch_PushEvent);
			((UIButtonNodeAdapter)this.XboxLiveScene.Adapters["CustomMatch"]).PushEvent += new UIButtonCallBack(XboxLiveCustomMatch_PushEvent);
			((UIButtonNodeAdapter)this.XboxLiveScene.Adapters["MakeMatch"]).PushEvent	+= new UIButtonCallBack(XboxLiveMakeMatch_PushEvent);
			((UIButtonNodeAdapter)this.XboxLiveScene.Adapters["Friend"]).PushEvent		+= new UIButtonCallBack(XboxLiveFriend_PushEvent);


			//この辺のゲームの情報持たせるとこは基本やること

			//ゲーム情報を初期化
			for(int i=0; i<GameInfo.StageRank.Length; i++)
			{
				//全部不明に
				GameInfo.StageRank[i] = StageRankType.Unknown;
			}
			// With the loop above, every title visit leaves all stage ranks Unknown and all stages
			// closed before stage select runs.
			for(int i=0; i<GameInfo.OpenStage.Length; i++)
			{
				//全部閉じてるに
				GameInfo.OpenStage[i] = false;
			}
			//ステージセレクトで変更される奴を初期化
			GameInfo.StageNo = 0;
			// Score totals are zeroed together with the stage number and active stage, so a new
			// run starts with no carried-over values.
			GameInfo.TotalScore = 0;
			GameInfo.MaxSS = 0;
			// An empty ActiveStage means no stage is chosen yet.
			GameInfo.ActiveStage = "";


			// シーン移動した時にSE(UI)を流す 
			this.TitleMenuTrialScene.ChangeFocusEvent += new UIChangeFocusCallBack( this.Scene_ChangeFocusEvent );
			// The same cursor, open and close sounds are hooked to the five menu screens;
			// BackScene, PressStart and LoginError get no sound hooks.
			this.TitleMenuTrialScene.TransFromCallBack += new UITransitionCallBack( this.Scene_TransFromCallBack );
			this.TitleMenuTrialScene.TransToCallBack += new UITransitionCallBack( this.Scene_TransToCallBack );

			this.TitleMenuScene.ChangeFocusEvent += new UIChangeFocusCallBack( this.Scene_ChangeFocusEvent );
			this.TitleMenuScene.TransFromCallBack += new UITransitionCallBack( this.Scene_TransFromCallBack );
			this.TitleMenuScene.TransToCallBack += new UITransitionCallBack( this.Scene_TransToCallBack );

			this.MultiPlayerScene.ChangeFocusEvent += new UIChangeFocusCallBack( this.Scene_ChangeFocusEvent );
			this.MultiPlayerScene.TransFromCallBack += new UITransitionCallBack( this.Scene_TransFromCallBack );
			this.MultiPlayerScene.TransToCallBack += new UITransitionCallBack( this.Scene_TransToCallBack );

			this.MultiPlayerTrialScene.ChangeFocusEvent += new UIChangeFocusCallBack( this.Scene_ChangeFocusEvent );
			this.MultiPlayerTrialScene.TransFromCallBack += new UITransitionCallBack( this.Scene_TransFromCallBack );
			this.MultiPlayerTrialScene.TransToCallBack += new UITransitionCallBack( this.Scene_TransToCallBack );

			this.XboxLiveScene.ChangeFocusEvent += new UIChangeFocusCallBack( this.Scene_ChangeFocusEvent );
			this.XboxLiveScene.TransFromCallBack += new UITransitionCallBack( this.Scene_TransFromCallBack );
			this.XboxLiveScene.TransToCallBack += new UITransitionCallBack( this.Scene_TransToCallBack );

			//画面フェードの準備
			fade = new FadeComponent(this.Game);
			this.Components.Add(fade);
			// Starting with FadeIn means Update will not act until the fade-in has finished.
			fade.FadeType = FadeType.FadeIn;

			// Title music starts here and keeps playing until Update calls AllStop just before
			// switching scenes.
			audioManager.Play( "Common", "bgm_00" );
		}

		/// <summary>
		/// このシーンがフォーカスを失ったときに呼び出されます。(手動の場合のみ)
		/// </summary>
		protected override void Dispose()
		{
			// Each member is removed from Components before it is disposed and then set to null,
			// so a repeated Dispose call skips it.
			if( this.fade != null )
			{
				this.Components.Remove(fade);
				this.fade.Dispose();
				fade = null;
			}

			if(this.uimanager != null)
			{
				this.Components.Remove(uimanager);
				this.uimanager.Dispose();
				this.uimanager = null;
			}

			if( this.backGround != null )
			{
				this.Components.Remove( this.backGround );
				this.backGround.Dispose();
				this.backGround = null;
			}

			if( this.uidata != null )
			{
				// uidata is disposed before the content manager that loaded it is unloaded.
				this.uidata.Dispose();
				this.uidata = null;
			}

			if( this.Content != null )
			{
				// Unload releases every asset loaded through this manager, including the text list
				// and UI data.
				this.Content.Unload();
				this.Content.Dispose();
				this.Content = null;
			}
		}


		/// <summary>
		/// Set only by the return-to-arcade handler; Update exits the game once the fade-out ends
		/// and no next scene is pending.
		/// </summary>
		bool isExitMusics = false;

		/// <summary>
		/// Set in Initialize only when the scene starts in trial mode.
		/// </summary>
		bool isStartTrial;

		/// <summary>
		/// このシーンがアクティブな間、シーンマネージャによって毎フレーム呼び出されます。
		/// </summary>
		/// <param name="gametime">ゲーム時間</param>
		protected override void Update( GameTime gametime )
		{
			// While the system guide overlay is open, the whole update is skipped, so pending
			// transitions wait until it closes.
			if( Guide.IsVisible )
			{
				return;
			}

			// Catches a purchase made during a trial session while the trial menu is shown. Player
			// one leaves, a save is requested and the menu jumps back to PressStart. There the
			// next start press links TitleMenuScene, because Guide.IsTrialMode is now false. The
			// check repeats only while the trial menu is enabled.
			if( this.isStartTrial && !Guide.IsTrialMode && this.TitleMenuTrialScene.IsEnable )
			{
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				pm.LeavePlayer( PlayerIndex.One );

				// ストレージマネージャを取得
				StorageManager sm = this.Game.Services.GetService( typeof( StorageManager ) ) as StorageManager;
				if( null == sm )
				{
					throw new System.InvalidOperationException( "StorageManagerが見つかりません" );
				}

				// IsSave is also set when backing out of the menu, so leaving the player and
				// requesting a save go together here as well.
				sm.IsSave = true;

				// プレミアム移行で長かった始まりシーンを一瞬で飛ばす
				this.TitleMenuTrialScene.ChangeScene( "PressStart", NamedFramePresetType.FinalStep );
			}

			//fadeがまだ終わってないときは処理しないよ
			if(!fade.IsFade)
			{
				//フェードが終わったから次のシーンがあれば次に進むってわけ
				if(nextscene != null)
				{
					// 終了時に音楽止める
					this.audioManager.AllStop();

					//次に進む
					SceneManager.ChangeScene(nextscene);
				}
				else if( this.isExitMusics )
				{
					// ゲーム終了
					this.Game.Exit();
				}
			}
		}


		/// <summary>
		/// このシーンがアクティブな間、シーンマネージャによって毎フレーム呼び出されます。
		/// </summary>
		/// <param name="gametime">ゲーム時間</param>
		protected override void Draw( GameTime gametime )
		{
			
		}




		//////////////////////////
		////内部的なやつ置き場////
		//////////////////////////

		/// <summary>
		/// シーンのパッドインデックスにプレイヤーインデックスをセット
		/// </summary>
		/// <param name="index"></param>
		private void SetScenePadIndexs( PlayerIndex index )
		{
			// Each menu screen is limited to one pad, the given one, so only the entered player
			// can drive the menus.
			this.TitleMenuTrialScene.PlayerCount = 1;
			this.TitleMenuTrialScene.PadIndexs[ 0 ] = index;

			this.TitleMenuScene.PlayerCount = 1;
			this.TitleMenuScene.PadIndexs[ 0 ] = index;

			this.MultiPlayerScene.PlayerCount = 1;
			this.MultiPlayerScene.PadIndexs[ 0 ] = index;

			this.MultiPlayerTrialScene.PlayerCount = 1;
			this.MultiPlayerTrialScene.PadIndexs[ 0 ] = index;

			this.XboxLiveScene.PlayerCount = 1;
			this.XboxLiveScene.PadIndexs[ 0 ] = index;

			// LoginError is pinned too, although it has no handlers here, so its input comes from
			// the same pad.
			this.LoginErrorScene.PlayerCount = 1;
			this.LoginErrorScene.PadIndexs[ 0 ] = index;
		}


		/// <summary>
		/// SE再生のみ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="arg"></param>
		private void OnlyDecideSE_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Used on buttons that only open another UI screen through the link data; the handler
			// just adds the decide sound.
			if( PadPressType.Decide == arg.Type )
			{
				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}


		#region メニュー入る
		private UIButtonNodeAdapter PressStartButton;
		/// <summary>
		/// MeinMenuBackButton is taken from the trial menu and MeinMenuTrialBackButton from the
		/// full menu; both use MeinMenuBackButton_PushEvent.
		/// </summary>
		private UIButtonNodeAdapter MeinMenuBackButton, MeinMenuTrialBackButton;


		/// <summary>
		/// "過去の記憶~アビリティ〜"と表示されている場所で押されると
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="arg"></param>
		private void PressStartButton_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// On Decide: enter player one, pin that pad to the menus and relink the menu for the
			// current trial state. Relinking here is what brings up the full menu after a purchase
			// during a trial session.
			if( PadPressType.Decide == arg.Type )
			{
				// プレイヤー1でエントリー
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				// A false return throws instead of leaving the menus with no entered player.
				if( !pm.EntryPlayer( PlayerIndex.One, false ) )
				{
					throw new System.InvalidOperationException( "エントリーに失敗" );
				}

				// メニューで操作できるプレイヤーを固定
				this.SetScenePadIndexs( pm.PlayerInfo[ 0 ].Index );

				// 体験版モードかどうかで次の画面を替える
				if( Guide.IsTrialMode )
				{
					UISceneAdapter.SetLinkScene( this.TitleMenuTrialScene );
				}
				else
				{
					UISceneAdapter.SetLinkScene( this.TitleMenuScene );
				}

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}
		/// <summary>
		/// PlayerInfo[0] can be null here, for instance after a press that was not Decide, so the
		/// flag is set only when an entry exists.
		/// </summary>
		private void PressStartButton_PushEndEvent( object sender, ref UIPushEventArg arg )
		{
			// プレイヤー1でエントリー
			// プレイヤーマネージャを取得
			PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
			if( null == pm )
			{
				throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
			}

			// ゲーマタグは毎回取得対象
			if( null != pm.PlayerInfo[ 0 ] )
			{
				pm.PlayerInfo[ 0 ].NeedGamerTag = true;
			}
		}

		#endregion


		#region 戻る

		/// <summary>
		/// メニューを戻る
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="arg"></param>
		private void MeinMenuBackButton_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Only a Return press counts: player one leaves, a save is requested through IsSave
			// and the cancel sound plays.
			if( PadPressType.Return == arg.Type )
			{
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				// エントリー解除
				pm.LeavePlayer( PlayerIndex.One );

				// ストレージマネージャを取得
				StorageManager sm = this.Game.Services.GetService( typeof( StorageManager ) ) as StorageManager;
				if( null == sm )
				{
					throw new System.InvalidOperationException( "StorageManagerが見つかりません" );
				}

				sm.IsSave = true;

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_01_Cancel" );
			}
		}
		#endregion

		#region エンド

		/// <summary>
		/// アーケードに戻るボタンを押したときに呼ばれるメソッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="arg"></param>
		private void TitleScene_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// No next scene is set, so when the fade-out ends Update takes the isExitMusics branch
			// and calls Game.Exit.
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ遷移
				this.fade.FadeType = FadeType.FadeOut;

				// 終了下降か
				this.isExitMusics = true;

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}

		#endregion


		#region プレイ開始シーン

		// "ひとり"を押したとき
		private void SinglePlayer_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Arcade and free play both open StageSelectScene with false and differ only in the
			// GameMode written to GameInfo.
			if( PadPressType.Decide == arg.Type )
			{
				// モードをセット
				this.GameInfo.GameMode = GameMode.Arcade;

				// 別シーンへ遷移
				this.fade.FadeType = FadeType.FadeOut;

				// The scene is only stored here; Update switches to it after the fade-out finishes
				// and all audio has been stopped.
				this.nextscene = new StageSelectScene(this.SceneManager, false);

				// 効果音再生
				this.audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		private void LocalGame_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Sets Multi mode, queues ControllerSelectScene and makes player two leave before that
			// scene starts.
			if( PadPressType.Decide == arg.Type )
			{
				// モードをセット
				this.GameInfo.GameMode = GameMode.Multi;

				//-元となるのはココ
				//別シーンへ移行
				this.fade.FadeType = FadeType.FadeOut;

				// このままだとただコピペスクエアなので
				this.nextscene = new ControllerSelectScene(this.SceneManager);

				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				pm.LeavePlayer( PlayerIndex.Two );

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}


		// XboxLive/QuickMatch
		private void XboxLiveQuickMatch_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// The four online handlers are alike except for the LobbyType given to LobbyScene:
			// QuickMatch here. Each makes the PlayerIndex.Two slot leave before the lobby starts.
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new LobbyScene( this.SceneManager, LobbyType.QuickMatch );

				//ロビーシーンを動かす前にPlayerIndexの1を放棄しないといけないのだ
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				pm.LeavePlayer( PlayerIndex.Two );

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}

		/// <summary>
		/// Same as quick match, but with LobbyType.CustomMatch.
		/// </summary>
		private void XboxLiveCustomMatch_PushEvent( object sender, ref UIPushEventArg arg )
		{
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new LobbyScene( this.SceneManager, LobbyType.CustomMatch );

				//ロビーシーンを動かす前にPlayerIndexの1を放棄しないといけないのだ
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				pm.LeavePlayer( PlayerIndex.Two );

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}

		/// <summary>
		/// Same as quick match, but with LobbyType.CreateServer.
		/// </summary>
		private void XboxLiveMakeMatch_PushEvent( object sender, ref UIPushEventArg arg )
		{
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new LobbyScene( this.SceneManager, LobbyType.CreateServer );

				//ロビーシーンを動かす前にPlayerIndexの1を放棄しないといけないのだ
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				pm.LeavePlayer( PlayerIndex.Two );

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}

		/// <summary>
		/// Same as quick match, but with LobbyType.PrivateServer.
		/// </summary>
		private void XboxLiveFriend_PushEvent( object sender, ref UIPushEventArg arg )
		{
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new LobbyScene( this.SceneManager, LobbyType.PrivateServer );

				//ロビーシーンを動かす前にPlayerIndexの1を放棄しないといけないのだ
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				pm.LeavePlayer( PlayerIndex.Two );

				// 効果音再生
				this.audioManager.PlaySE( "Common", "SE_00_Decide_re" );
			}
		}



		// "フリー"を押したとき
		private void Free_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Free play shares the arcade route into StageSelectScene; only GameMode.Free differs.
			if( PadPressType.Decide == arg.Type )
			{
				// モードをセット
				this.GameInfo.GameMode = GameMode.Free;

				// 別シーンへ遷移
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new StageSelectScene(this.SceneManager, false);

				// 効果音再生
				this.audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		// "ランキング"を押したとき
		private void LeaderBoards_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Opens RankingScene with false after the fade-out, and does not change GameMode.
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new RankingScene(this.SceneManager, false);

				// 効果音再生
				this.audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}


		// "ヘルプ"を押したとき
		private void Help_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Opens HelpScene after the fade-out; game info is left as Initialize set it.
			if( PadPressType.Decide == arg.Type )
			{
				// 別シーンへ
				this.fade.FadeType = FadeType.FadeOut;

				this.nextscene = new HelpScene(this.SceneManager);

				// 効果音再生
				this.audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		// Unlockボタンを押したときに呼ばれるメソッド(体験版)
		private void Unlock_PushEvent( object sender, ref UIPushEventArg arg )
		{
			// Hooked to the trial menu's Unlock push-end event. The marketplace opens for player
			// one's pad, then player one leaves. The decide sound plays whether or not an
			// exception was caught.
			if( PadPressType.Decide == arg.Type )
			{
				// プレイヤーマネージャを取得
				PlayerManager pm = this.Game.Services.GetService( typeof( PlayerManager ) ) as PlayerManager;
				if( null == pm )
				{
					throw new System.InvalidOperationException( "PlayerManagerが見つかりません" );
				}

				try
				{
					// 表示を突破して後ほどマーケットを出す
					if(pm.PlayerInfo[0] != null)
					{
						// Any exception from here is caught below and shown as an error message
						// box instead of ending the game.
						Guide.ShowMarketplace(pm.PlayerInfo[0].Index);
						// ここでエントリー解除
						pm.LeavePlayer( PlayerIndex.One );
					}
				}
				catch
				{
					// GameInfoServiceを取得
					GameInfoService gameInfo = this.Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
					// The catch path fetches GameInfoService again instead of using the GameInfo
					// field, and throws if it is missing.
					if(null == gameInfo)
					{
						throw new System.InvalidOperationException("GameInfoServiceが見つかりません");
					}

					string Title = gameInfo.TextList["error1"];
					string Mesge = gameInfo.TextList["error9"];
					string Btn = gameInfo.TextList["error3"];

					// One button, which is also the default index 0 passed below.
					string[] stringBtn = { Btn };

					// PlayerInfoもDraw前なのでここでエラー出したくない
					Guide.BeginShowMessageBox(pm.PlayerInfo[0].Index, Title, Mesge, stringBtn, 0, MessageBoxIcon.Error, this.CallbackErrorMessageBox, null);
				}


				// 効果音再生
				this.audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		/// <summary>
		/// Completes the asynchronous message box started in Unlock_PushEvent; the chosen button is
		/// not used.
		/// </summary>
		private void CallbackErrorMessageBox(IAsyncResult result)
		{
			Guide.EndShowMessageBox(result);
		}

		#endregion

		#region 効果音再生


		/// <summary>
		/// シーンの移動時に行われる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="arg"></param>
		private void Scene_ChangeFocusEvent( object sender, ref UIPushEventArg arg )
		{
			// 効果音再生
			this.audioManager.PlaySE( "Common", "SE_02_Cursor" );
		}
		/// <summary>
		/// Plays the open sound when a menu screen transitions from its state; it is hooked to the
		/// same five screens as the cursor sound.
		/// </summary>
		private void Scene_TransFromCallBack(object sender, ref UIPushEventArg arg)
		{
			// 効果音再生
			this.audioManager.PlaySE( "Common", "SE_03_Open_re" );
		}
		/// <summary>
		/// Plays the close sound on the matching transition-to callback of those five screens.
		/// </summary>
		private void Scene_TransToCallBack(object sender, ref UIPushEventArg arg)
		{
			// 効果音再生
			this.audioManager.PlaySE( "Common", "SE_04_Close_re" );
		}

		#endregion
		#endregion
	}
}
