/*
 * Runs the song-selection screen. Initialize loads the current stage group into stageInfos and
 * decides which stages can be chosen, using save data, arcade rank points, trial flags or network
 * flags. It then builds the jacket ring, profile and level windows, background, fade and UI
 * dialogs as components. Each Update first lets the fade, the dialog timers and any open dialog
 * take over, and only then feeds player 0's pad into ProcInput, where Left/Right rotate the ring,
 * Up/Down change difficulty and A starts the stage; a network client instead applies the host's
 * choices through ProcRecv. The ring reports back through CallBackStopJacket, so a song change
 * finishes only after the ring stops, and Update changes scenes only once nextscene is set and the
 * fade has ended.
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

using Hound;
using Hound.Audio;
using Hound.Scene;
using Hound.UI;

using Abi_2;
using Abi_2.PlayGame;
using Abi_2.Player;
using Abi_2.StageSelect.Objects;
using Abi_2.Title;
using Abi_2.Utility;
using Abi_2_Library.Menu;
using Abi_2_Library.Stage;
using Abi_2_Library.Utility;
using Abi_2.ControllerSelect;


namespace Abi_2.StageSelect
{
	/// <summary>
	/// 曲選択画面シーン
	/// </summary>
	public class StageSelectScene : Scene
	{
        #region 定義

        /// <summary>
        /// 押しっぱ反応のキーを受付けるまでの時間
        /// </summary>
        private const float HoldTime = 500.0f; // ms


        /// <summary>
        /// シーンからシーンに受け渡すリソース
        /// </summary>
        private struct RecvData
        {
            /// <summary>
            /// type is 3 for a received song/level change and 4 for a received song selection; all
            /// three fields at -1 means nothing is pending.
            /// </summary>
            public int type;
            public int idx;
            public int level;

            public void Clear()
            {
                type = idx = level = -1;
            }

            /// <summary>
            /// Pending data is recognised only by all three fields being -1, which Clear restores
            /// after ProcRecv has applied a message.
            /// </summary>
            public bool IsClear()
            {
                return (this.type == -1 && this.idx == -1 && this.level == -1);
            }
        }

        #endregion



        #region 変数＆コンストラクタ

        /// <summary>
        /// コンテンツ
        /// </summary>
        ContentManager content;

        /// <summary>
        /// オーディオマネージャ
        /// </summary>
        AudioManager audioManager;

        /// <summary>
        /// ストレージマネージャ
        /// </summary>
        StorageManager storageManager;

        /// <summary>
        /// プロパティ
        /// </summary>
        StageSelectParameters parameters;
        /// <summary>
        /// Content-pipeline list of stage groups; EnumStageData reads only the group picked by
        /// gameInfo.StageGroup.
        /// </summary>
        StageList stageList;

        /// <summary>
        /// フェードコンポーネント
        /// </summary>
        FadeComponent fade;

        /// <summary>
        /// 背景コンポーネント
        /// </summary>
        NotesBgComponent gradationBg;

        /// <summary>
        /// ジャケットリング表示
        /// </summary>
        JacketRing jacketRing;

        /// <summary>
        /// プロフィールウィンドウ
        /// </summary>
        ProfileWindow profileWindow;

        /// <summary>
        /// レベル選択ウィンドウ
        /// </summary>
        LevelWindow levelWindow;

        /// <summary>
        /// その他表示物
        /// </summary>
        Etc etc;

        /// <summary>
        /// スプライトバッチ
        /// </summary>
        SpriteBatch spriteBatch;

        /// <summary>
        /// プレイ情報
        /// </summary>
        GameInfoService gameInfo;

        /// <summary>
        /// 直前のアナログスティック情報
        /// </summary>
        GamePadState oldGamePadState;

        /// <summary>
        /// ステージ情報リスト
        /// </summary>
        List<StageInfo> stageInfos;

        /// <summary>
        /// 選択中の曲番号
        /// </summary>
        int songIndex;

        /// <summary>
        /// プロフィールウィンドウ表示タイマー
        /// </summary>
        Timer profileVisibleTimer;

        /// <summary>
        /// 押しっぱ時に操作可能とするまでのタイマー
        /// </summary>
        Timer holdTimer = new Timer(HoldTime);

        /// <summary>
        /// Cleared when a rotation or hold starts and set again only in CallBackStopJacket, so
        /// selecting, changing level and new rotations all wait until the ring has stopped.
        /// </summary>
        bool enableSongSelect = true;

        /// <summary>
        /// Makes DialogWatching run its save and unlock dialog logic once, on the first Update that
        /// reaches it.
        /// </summary>
        bool updateFirst = true;

        /// <summary>
        /// Titles of stages newly unlocked by SettingEnableStage_Product, at most three; appearNum
        /// counts the filled slots.
        /// </summary>
        string[] appearMusicaTitle = new string[3];

        /// <summary>
        /// Player 0; its pad index drives all input in this scene and in every dialog.
        /// </summary>
        PlayerInfo onePlayerInfo;

        /// <summary>
        /// Once set, Update switches to this scene as soon as the fade is no longer running;
        /// ProcInput and NetworkCheckError also treat a non-null value as the scene being left.
        /// </summary>
        Scene nextscene;

        #endregion

        UIManagerEX uimanager;
        UIData uidata;
        UIData uidataSave;
        UISceneAdapter appearDialog;
        UISceneAdapter quit;
        UISceneAdapter saveDialog;
        /// <summary>
        /// Standing UI shown while no dialog is open; its String button's Cancel press is handled
        /// in Return_PushEvent.
        /// </summary>
        UISceneAdapter returnUI;
        /// <summary>
        /// Number of titles stored in appearMusicaTitle; above zero, DialogWatching shows the
        /// unlock dialog.
        /// </summary>
        int appearNum = 0;
        /// <summary>
        /// Set when an unlock opens a stage that saveData did not yet have, which makes
        /// DialogWatching save the score and the game data.
        /// </summary>
        bool appearSave = false;
        /// <summary>
        /// Loaded in SettingEnableStage_Product, updated with arcade unlocks, and written back in
        /// DialogWatching.
        /// </summary>
        SaveData saveData; 
        /// <summary>
        /// Picks the branch of SettingEnableStage_Product: false resets the arcade stage flags,
        /// true evaluates unlocks from earned ranks.
        /// </summary>
        bool continueMenu;

        /// <summary>
        /// False from BeginDialog until EndDialog; while false, DialogWatching makes Update skip
        /// input.
        /// </summary>
        bool dialogClosed = true;
        DialogMode dialogMode = DialogMode.None;
        /// <summary>
        /// Started by BeginDialog; while it runs, Update returns early every frame, and when it
        /// expires the dialog for dialogMode is shown.
        /// </summary>
        Timer openDialogTimer;
        /// <summary>
        /// Started by a dialog button; while it runs, Update returns early, and when it expires the
        /// dialog closes and, after a confirmed quit, the next scene is chosen.
        /// </summary>
        Timer endDialogTimer;


        /// <summary>
        /// Latest choice received from the host; a newer message overwrites one that ProcRecv has
        /// not yet applied.
        /// </summary>
        RecvData recvData = new RecvData();

        /// <summary>
        /// Created only in Network mode; every use of it sits behind a Network mode check.
        /// </summary>
        StageSelectNetworkManager network;

        /// <summary>
        /// Shown only on a network client.
        /// </summary>
        UISceneAdapter selectWindow;

        /// <summary>
        /// Max counts the directions and is not one itself; CheckInputArrow returns 0 for it.
        /// </summary>
        enum ALLOWBUTTON : int
        {
            Up = 0,
            Down,
            Left,
            Right,

            Max,
        }

        /// <summary>
        /// Classifies one direction as 0 (up in both states), 1 (just pressed), 2 (held) or 3 (just
        /// released). A direction counts as pressed when its D-pad button is down or the left stick
        /// is past 0.5 that way: Y above 0.5 for Up, Y below -0.5 for Down, X below -0.5 for Left,
        /// X above 0.5 for Right.
        /// </summary>
        private int CheckInputArrow(GamePadState oldPadState, GamePadState gamePadState, ALLOWBUTTON arrow)
        {
            ButtonState btnBefore;
            ButtonState btnNow;

            float axisXBefore = 0.0f;
            float axisXNow = 0.0f;

            // True means the positive side of the axis counts as pressed; false means the negative
            // side.
            bool axisInvX = false;


            switch (arrow)
            {
            case ALLOWBUTTON.Up:
                btnBefore = oldGamePadState.DPad.Up;
                btnNow = gamePadState.DPad.Up;

                axisXBefore = oldGamePadState.ThumbSticks.Left.Y;
                axisXNow = gamePadState.ThumbSticks.Left.Y;

                axisInvX = true;
                break;

            case ALLOWBUTTON.Down:
                btnBefore = oldGamePadState.DPad.Down;
                btnNow = gamePadState.DPad.Down;

                axisXBefore = oldGamePadState.ThumbSticks.Left.Y;
                axisXNow = gamePadState.ThumbSticks.Left.Y;

                axisInvX = false;
                break;

            case ALLOWBUTTON.Left:
                btnBefore = oldGamePadState.DPad.Left;
                btnNow = gamePadState.DPad.Left;

                axisXBefore = oldGamePadState.ThumbSticks.Left.X;
                axisXNow = gamePadState.ThumbSticks.Left.X;

                axisInvX = false;
                break;

            case ALLOWBUTTON.Right:
                btnBefore = oldGamePadState.DPad.Right;
                btnNow = gamePadState.DPad.Right;

                axisXBefore = oldGamePadState.ThumbSticks.Left.X;
                axisXNow = gamePadState.ThumbSticks.Left.X;

                axisInvX = true;
                break;

            default:
                return 0;
            }



            bool pushBefore = (btnBefore == ButtonState.Pressed);
            bool pushNow = (btnNow == ButtonState.Pressed);

            // The stick is read only when the D-pad button is up, so either input alone is enough.
            if (!pushBefore) {
                if (axisInvX) {
                    pushBefore = (axisXBefore > 0.5f);
                }
                else {
                    pushBefore = (axisXBefore < -0.5f);
                }
            }

            if (!pushNow) {
                if (axisInvX) {
                    pushNow = (axisXNow > 0.5f);
                }
                else {
                    pushNow = (axisXNow < -0.5f);
                }
            }

            // Example for Right: stick X going 0.2 to 0.8 returns 1, staying at 0.8 returns 2, and
            // 0.8 to 0.3 returns 3.
            if (!pushBefore && pushNow) {
                return 1;
            }
            else if (pushBefore && pushNow) {
                return 2;
            }
            else if (pushBefore && !pushNow) {
                return 3;
            }


            return 0;
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager">シーンマネージャ</param>
		public StageSelectScene(SceneManager manager, bool continueMenu) : base(manager)
		{
            // Also handed to Etc, which receives it in Initialize.
            this.continueMenu = continueMenu;
        }


        #region コンポーネント＆リソース制御

        /// <summary>
        /// Order matters here: stageInfos must exist before SettingEnableStage, the windows and
        /// NetworkInit, and uidata must be loaded before NetworkInit builds the client's select
        /// window. A missing service throws at once.
        /// </summary>
        protected override void Initialize()
		{
			// コンテンツ・マネージャ初期化
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            // プレイ管理情報初期化
            gameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            if (gameInfo == null)
            {
                throw new Exception("ゲームの進行管理が取得できませんでした。");
            }


            // オーディオマネージャ初期化
            audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
            if (audioManager == null)
            {
                throw new Exception("オーディオマネージャが取得できませんでした。");
            }

            // ストレージマネージャ
            storageManager = Game.Services.GetService(typeof(StorageManager)) as StorageManager;
            if (storageManager == null)
            {
                throw new Exception("ストレージマネージャが取得できませんでした。");
            }


            // 選択曲番号取得
            songIndex = gameInfo.StageNo;


            // プロパティ読み込み
            parameters = content.Load<StageSelectParameters>("StageSelect/Param/Parameters");
            // Stage group list; EnumStageData indexes it with gameInfo.StageGroup.
            stageList = content.Load<StageList>("Stage/StageList");


            // スプライトバッチ初期化
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // ステージリスト読み込み
            EnumStageData();


            // Sets which stages can be chosen; in Network mode NetworkInit overwrites these flags
            // afterwards.
            SettingEnableStage();


            // プレイヤー情報取得
            PlayerManager player = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            // Only player 0's pad is ever read by this scene.
            onePlayerInfo = player.PlayerInfo[0];


            // グラデーション背景コンポーネント
            gradationBg = new NotesBgComponent(Game, false, 128.0f);
            Components.Add(gradationBg);


            // ジャケットリング登録
            jacketRing = new JacketRing(Game, stageInfos);
            // The ring calls these back when it stops on a song and on each repeated step of a
            // held rotation.
            jacketRing.CallBackStopJacket = CallBackStopJacket;
            jacketRing.CallBackRepeatRotate = CallBackRepeatRotate;
            Components.Add(jacketRing);
            

            // 難易度選択ウィンドウ
            levelWindow = new LevelWindow(Game);
            Components.Add(levelWindow);


            // プロフィールウィンドウ
            profileWindow = new ProfileWindow(Game, stageInfos);
            // gameInfo.StageNo must be a valid index into this group's stageInfos, or this line
            // throws.
            profileWindow.SetProfile(stageInfos[songIndex]);
            Components.Add(profileWindow);

            
            // その他
            etc = new Etc(Game, continueMenu);
            Components.Add(etc);


            // プロフィールウィンドウ表示タイマー
            profileVisibleTimer = new Timer(parameters.ProfileWindowVisibleTime);
            // Once ProfileWindowVisibleTime passes without a song change, Update opens the profile
            // and level windows and starts the stage's preview BGM.
            profileVisibleTimer.Start();


            // BGM
            audioManager.Play("Common", parameters.BGM);

            uimanager = new UIManagerEX(Game);
            Components.Add(uimanager);



            uidata = content.Load<UIData>("UI/StageSelectUI");
            uidata.TextList = ((GameInfoService)Game.Services.GetService(typeof(GameInfoService))).TextList;
            uidataSave = content.Load<UIData>("UI/ResultUI");
            uidataSave.TextList = ((GameInfoService)Game.Services.GetService(typeof(GameInfoService))).TextList;

            appearDialog = new UISceneAdapter(uidata.Scenes["AppearMusica"]);
            saveDialog = new UISceneAdapter(uidataSave.Scenes["Save"]);
            // Multi mode sends quit and return to the controller-select layouts; every other mode
            // uses the title layouts.
            if (gameInfo.GameMode == GameMode.Multi)
            {
                quit = new UISceneAdapter(uidata.Scenes["QuitController"]);
                returnUI = new UISceneAdapter(uidata.Scenes["ReturnController"]);
            }
            else
            {
                quit = new UISceneAdapter(uidata.Scenes["QuitTitle"]);
                returnUI = new UISceneAdapter(uidata.Scenes["ReturnTitle"]);
            }

            // Each dialog takes input only from player 0's pad.
            appearDialog.PlayerCount = 1;
            appearDialog.PadIndexs[0] = onePlayerInfo.Index;
            quit.PlayerCount = 1;
            quit.PadIndexs[0] = onePlayerInfo.Index;
            returnUI.PlayerCount = 1;
            returnUI.PadIndexs[0] = onePlayerInfo.Index;

            ((UIButtonNodeAdapter)quit.Adapters["Yes"]).PushEvent += QuitYes_PushEvent;
            ((UIButtonNodeAdapter)quit.Adapters["No"]).PushEvent += QuitNo_PushEvent;

            ((UIButtonNodeAdapter)appearDialog.Adapters["Yes"]).PushEvent += AppearYes_PushEvent;

            ((UIButtonNodeAdapter)returnUI.Adapters["String"]).PushEvent += Return_PushEvent;


            returnUI.Adapters["String"].Enable = false;

            UISceneAdapter.SetLinkScene(appearDialog);
            UISceneAdapter.SetLinkScene(quit);
            UISceneAdapter.SetLinkScene(saveDialog);
            UISceneAdapter.SetLinkScene(returnUI);


            // フェードの設定
            fade = new FadeComponent(Game);
            Components.Add(fade);
            fade.FadeType = FadeType.FadeIn;
            

            // Both timers start idle; BeginDialog and the dialog buttons replace them with new
            // timed instances that are already started.
            openDialogTimer = new Timer();
            endDialogTimer = new Timer();

            // Runs last because it overrides the stage flags set above and needs uidata and
            // stageInfos.
            NetworkInit();

        }

        /// <summary>
        /// Cancel on the return UI. In Arcade it asks for confirmation through the quit dialog.
        /// Other modes fade out at once toward the title screen (Network also ends the session) or
        /// toward controller selection (Multi). Any other mode throws.
        /// </summary>
        private void Return_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == (PadPressType)Hound.VirtualPad.Cancel)
            {
                audioManager.PlaySE("Common", parameters.SE_Decide);

                if (gameInfo.GameMode == GameMode.Arcade)
                {
                    BeginDialog(DialogMode.Quit);
                }
                else
                {
                    // 次のシーンへ移行
                    fade.FadeType = FadeType.FadeOut;

                    switch (gameInfo.GameMode)
                    {
                        case GameMode.Network:
                            nextscene = new TitleScene(this.SceneManager);
                            this.network.KillSession();
                            break;
                        case GameMode.Arcade:
                        case GameMode.Free:
                            nextscene = new TitleScene(this.SceneManager);
                            break;
                        case GameMode.Multi:
                            nextscene = new ControllerSelectScene(this.SceneManager);
                            break;

                        default:
                            throw new Exception("プレイモードが不正です。");
                    }
                }

            }
        }

		/// <summary>
		/// Releases the dialogs, UI data, screen components, sprite batch and content manager,
		/// which also holds the stage data loaded in EnumStageData; NetworkDelete runs last.
		/// </summary>
		protected override void Dispose()
		{
            if (saveDialog != null)
            {
                saveDialog.Dispose();
                saveDialog = null;
            }
            if (appearDialog != null)
            {
                appearDialog.Dispose();
                appearDialog = null;
            }
            if (quit != null)
            {
                quit.Dispose();
                quit = null;
            }

            if (uidataSave != null)
            {
                uidataSave.Dispose();
                uidataSave = null;
            }
            if (uidata != null)
            {
                uidata.Dispose();
                uidata = null;
            }

            if (uimanager != null)
            {
                Components.Remove(uimanager);
                uimanager.Dispose();
                uimanager = null;
            }


			// フェードリソース開放
			if (fade != null)
			{
				Components.Remove(fade);
				fade.Dispose();
				fade = null;
			}

			// プロフィールウィンドウリソース開放
			if (profileWindow != null)
			{
				Components.Remove(profileWindow);
				profileWindow.Dispose();
				profileWindow = null;
			}

			// レベルウィンドウリソース開放
			if (levelWindow != null)
			{
				Components.Remove(levelWindow);
				levelWindow.Dispose();
				levelWindow = null;
			}

			// ジャケットリングリソース開放
			if (jacketRing != null)
			{
				Components.Remove(jacketRing);
				jacketRing.Dispose();
				jacketRing = null;
			}

			// その他リソース解放
			if (etc != null)
			{
				Components.Remove(etc);
				etc.Dispose();
				etc = null;
			}

			// 背景リソース解放
			if (gradationBg != null)
			{
				Components.Remove(gradationBg);
				gradationBg.Dispose();
				gradationBg = null;
			}

			// スプライトバッチ破棄
			if (spriteBatch != null)
			{
				spriteBatch.Dispose();
				spriteBatch = null;
			}
			
			// コンテンツマネージャ破棄
			if (content != null)
			{
				content.Unload();
				content.Dispose();
				content = null;
			}

            NetworkDelete();
        }

		protected override void Update(GameTime gametime)
		{
			// ガイド表示中は処理停止
            if (Guide.IsVisible)
            {
                return;
            }

            // The error check runs before everything else, so the error box can appear even while
            // a dialog timer is running.
            NetworkCheckError();


			// シーン終了
			if (!fade.IsFade && nextscene != null)
			{
				// The scene change waits for the fade-out to end; the preview BGM is stopped
				// without resuming the scene BGM.
				SceneManager.ChangeScene(nextscene);
                StopWatchBgm(false);
			}

            if (openDialogTimer.CheckEnable())
            {
                // An early return here also skips input and the oldGamePadState update for the
                // whole delay.
                if (!openDialogTimer.Tick(gametime))
                {
                    return;
                }

                openDialogTimer.Clear();
                // OpenDialog replaces the current UI tasks with the dialog for dialogMode.
                OpenDialog(dialogMode);
            }

            if (endDialogTimer.CheckEnable())
            {
                if (!endDialogTimer.Tick(gametime))
                {
                    return;
                }

                // EndDialog runs before the destination is chosen; while the fade is FadeOut it
                // does not put returnUI back.
                EndDialog();
                endDialogTimer.Clear();

                // QuitYes sets FadeOut before starting this timer, so this branch picks the
                // destination after a confirmed quit; AppearYes and QuitNo only close the dialog.
                if (fade.FadeType == FadeType.FadeOut)
                {
                    // 次のシーンへ移行
                    switch (gameInfo.GameMode)
                    {
                        case GameMode.Network:
                            nextscene = new TitleScene(this.SceneManager);
                            this.network.KillSession();
                            break;
                        case GameMode.Arcade:
                        case GameMode.Free:
                            nextscene = new TitleScene(this.SceneManager);
                            break;
                        case GameMode.Multi:
                            nextscene = new ControllerSelectScene(this.SceneManager);
                            break;

                        default:
                            throw new Exception("プレイモードが不正です。");
                    }
                }
            }


            if (DialogWatching())
            {
                // The flag makes the first frame after a dialog closes skip input while still
                // refreshing oldGamePadState, so a button held down from the dialog is seen as
                // held rather than newly pressed.
                keepDialogWatching = true;
                return;
            }

			// アナログスティックの情報取得
			GamePadState gamePadState = GamePad.GetState(onePlayerInfo.Index);

            // In Network mode the host reads its own pad, and a client ignores its pad and applies
            // recvData instead.
            if(!keepDialogWatching)
            {
                // 入力処理
                if (gameInfo.GameMode != GameMode.Network)
                {
                    ProcInput(gametime, gamePadState);
                }
                else if(this.network.IsServer())
                {
                    ProcInput(gametime, gamePadState);
                }
                else
                {
                    ProcRecv();
                }


                // プロフィールウィンドウ表示タイマー
                if (profileVisibleTimer.Tick(gametime))
                {
                    ResetProfileVisibleTimer();
                    profileWindow.OpenWindow();
                    levelWindow.OpenWindow();

                    PlayWatchBgm();
                }
            }

            // Cleared only after the skipped frame, so it affects exactly one frame after a
            // dialog.
            keepDialogWatching = false;

			// アナログスティックの情報更新
			oldGamePadState = gamePadState;
		}


        /// <summary>
        /// ダイアログ監視・操作処理
        /// </summary>
        /// <returns>ダイアログ操作</returns>
        private bool DialogWatching()
        {
            // On the first call it queues the post-play dialogs, and trial mode shows none. In
            // Arcade with a newly saved unlock it saves the score and the game data and enters
            // Save mode; otherwise it shows the unlock dialog when titles exist. returnUI is
            // queued here only when nothing was unlocked; otherwise EndDialog queues it after the
            // dialogs.
            if (updateFirst)
            {
                if (!Guide.IsTrialMode)
                {
                    if (gameInfo.GameMode == GameMode.Arcade)
                    {
                        if (appearSave)
                        {
                            GameMain game = Game as GameMain;
                            if (game == null)
                            {
                                throw new Exception("GameMainが取得できませんでした。");
                            }

                            storageManager.SaveScore(saveData);
                            BeginDialog(DialogMode.Save);
                            game.SaveData();
                        }
                        else if (appearNum > 0)
                        {
                            BeginAppearMusica();
                        }
                    }
                    else
                    {                        
                        if (appearNum > 0)
                        {
                            BeginAppearMusica();
                        }
                    }
                }

                if (appearNum == 0)
                {
                    uimanager.AddTask(returnUI);
                }

                updateFirst = false;
            }
            else if(dialogMode == DialogMode.Save)
            {
                EndDialog();
                if (appearNum > 0)
                {
                    BeginAppearMusica();
                }
            }


            // True while a dialog is open, from BeginDialog until EndDialog, which makes Update
            // skip input.
            if (!dialogClosed)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 画面描画
        /// </summary>
        /// <param name="gametime"></param>
        protected override void Draw(GameTime gametime)
		{
			// プロフィールウィンドウを先に描画しておく
			profileWindow.DrawCanvas();
		}

		#endregion
		
        /// <summary>
        /// ステージリストを使って
        /// </summary>
        private void EnumStageData()
        {
            // stageInfos follows the order of the group's stage list, and the code indexes
            // gameInfo.OpenStage, StageRank and NetworkOpenStage with the same index i.
            stageInfos = new List<StageInfo>();

            for (int i = 0; i < stageList.GroupList.Group[gameInfo.StageGroup].Stage.Count; i++)
            {
                string ssFilepath = "Stage/" + stageList.GroupList.Group[gameInfo.StageGroup].Stage[i];
                // Each StageData is loaded through this scene's content manager, which Dispose
                // unloads.
                stageInfos.Add(new StageInfo(ssFilepath, content.Load<StageData>(ssFilepath), gameInfo.TextList));
            }
        }


        /// <summary>
        /// Trial mode only turns stages on by their trial flags; the full version uses save data
        /// and arcade progress.
        /// </summary>
        private void SettingEnableStage()
        {
            if (!Guide.IsTrialMode)
            {
                SettingEnableStage_Product();
            }
            else
            {
                SettingEnableStage_Trial();
            }
        }

        /// <summary>
        /// Points per rank, indexed by the integer value of StageRankType; GetStagesPoint adds them
        /// up per group of stages.
        /// </summary>
        private static int[] RankToPoint = new int[]
        {
            10,
            7,
            5,
            3,
            1,
            0
        };


        enum StageType : int
        {
            First, // 1 ~ 3
            Second, // 4 ~ 6,
            Third,  // 7 ~ 9
            Last,   // 10
        }

        /// <summary>
        /// Sums the points of one group's ranks. Example: rank values 0, 1 and 3 in the first group
        /// give 10 + 7 + 3 = 20, which reaches the 11 that SettingEnableStage_Product needs; values
        /// 2, 4 and 5 give 5 + 1 + 0 = 6, which does not. StageRank needs at least ten entries.
        /// </summary>
        private int GetStagesPoint(StageType stage)
        {
            int point = 0;

            switch (stage)
            {
                case StageType.First:
                    point += RankToPoint[(int)gameInfo.StageRank[0]];
                    point += RankToPoint[(int)gameInfo.StageRank[1]];
                    point += RankToPoint[(int)gameInfo.StageRank[2]];
                    break;

                case StageType.Second:
                    point += RankToPoint[(int)gameInfo.StageRank[3]];
                    point += RankToPoint[(int)gameInfo.StageRank[4]];
                    point += RankToPoint[(int)gameInfo.StageRank[5]];
                    break;

                case StageType.Third:
                    point += RankToPoint[(int)gameInfo.StageRank[6]];
                    point += RankToPoint[(int)gameInfo.StageRank[7]];
                    point += RankToPoint[(int)gameInfo.StageRank[8]];
                    break;

                case StageType.Last:
                    point += RankToPoint[(int)gameInfo.StageRank[9]];
                    break;
            }

            return point;
        }

        /// <summary>
        /// ゲーム開始時の情報設定
        /// </summary>
        private void SettingEnableStage_Product()
        {
            GameMain game = Game as GameMain;
            if (game == null)
            {
                throw new Exception("GameMainが取得できませんでした。");
            }

            // セーブデータの呼出し
            saveData = storageManager.GetSaveData();
           

            // 条件解放ステージをクリア
            if (!continueMenu)
            {
                // A new arcade run opens only the first three stages and closes all the others,
                // whatever the save data holds.
                if (gameInfo.GameMode == GameMode.Arcade)
                {
                    for(int i = 0; i < 3; i++)
                    {
                        gameInfo.OpenStage[i] = true;
                    }
                    for (int i = 3; i < gameInfo.OpenStage.Length; i++)
                    {
                        gameInfo.OpenStage[i] = false;
                    }
                }
                else
                {
                    // Other modes take their open flags straight from the save data.
                    for (int i = 0; i < gameInfo.OpenStage.Length; i++)
                    {
                        gameInfo.OpenStage[i] = saveData.OpenStage[i];
                    }
                }
            }
            // 続きから
            else
            {
                // Continuing in arcade: each stage that is already open is recorded in saveData.
                // Each closed stage at index 3 to 5, 6 to 8 or 9 opens when the group before it
                // scores at least 11 points. Example: stage 4 is closed and the first group scores
                // 12, so it opens and its title is listed.
                if (gameInfo.GameMode == GameMode.Arcade)
                {
                    for (int i = 0; i < gameInfo.OpenStage.Length; i++)
                    {
                        if (gameInfo.OpenStage[i])
                        {
                            saveData.OpenStage[i] = true;
                        }
                        else
                        {
                            if (i >= 3)
                            {
                                if (i < 6)
                                {
                                    if (GetStagesPoint(StageType.First) >= 11)
                                    {
                                        if (!saveData.OpenStage[i])
                                        {
                                            // Only a stage missing from the save data triggers
                                            // saving, so reopening a stage that is already saved
                                            // does not save again.
                                            appearSave = true;
                                        }
                                        gameInfo.OpenStage[i] = true;
                                        saveData.OpenStage[i] = true;
                                        // At most three titles are kept; any further unlocks still
                                        // open but are not listed in the dialog.
                                        if (appearNum < appearMusicaTitle.Length)
                                        {
                                            appearMusicaTitle[appearNum++] = stageInfos[i].StageData.Title;
                                        }
                                    }
                                }
                                else if (i < 9)
                                {
                                    if (GetStagesPoint(StageType.Second) >= 11)
                                    {
                                        if (!saveData.OpenStage[i])
                                        {
                                            appearSave = true;
                                        }
                                        gameInfo.OpenStage[i] = true;
                                        saveData.OpenStage[i] = true;
                                        if (appearNum < appearMusicaTitle.Length)
                                        {
                                            appearMusicaTitle[appearNum++] = stageInfos[i].StageData.Title;
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    // Only index 9 belongs to the last group; closed stages past 9
                                    // stay closed here.
                                    if (i == 9)
                                    {
                                        if (GetStagesPoint(StageType.Third) >= 11)
                                        {
                                            if (!saveData.OpenStage[i])
                                            {
                                                appearSave = true;
                                            }
                                            gameInfo.OpenStage[i] = true;
                                            saveData.OpenStage[i] = true;
                                            if (appearNum < appearMusicaTitle.Length)
                                            {
                                                appearMusicaTitle[appearNum++] = stageInfos[i].StageData.Title;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Stages beyond the length of OpenStage are enabled and never marked as played; Played
            // is set only in Arcade, from a rank other than Unknown.
            for (int i = 0; i < stageInfos.Count; i++)
            {
                if (i < gameInfo.OpenStage.Length)
                {
                    stageInfos[i].Enable = gameInfo.OpenStage[i];

                    if (gameInfo.GameMode == GameMode.Arcade)
                    {
                        stageInfos[i].Played = (gameInfo.StageRank[i] != StageRankType.Unknown);
                    }
                    else
                    {
                        stageInfos[i].Played = false;
                    }
                }
                else
                {                    
                    stageInfos[i].Enable = true;
                    stageInfos[i].Played = false;
                }
            }

        }


        /// <summary>
        /// ゲーム開始時の情報設定
        /// </summary>
        private void SettingEnableStage_Trial()
        {
            // Only ever sets Enable to true and never clears it. Arcade and Free use
            // TrialSinglePlay, and Multi uses TrialMultiPlay.
            for (int i = 0; i < stageInfos.Count; i++)
            {
                if (gameInfo.GameMode == GameMode.Arcade || gameInfo.GameMode == GameMode.Free)
                {
                    if (stageInfos[i].StageData.TrialSinglePlay)
                    {
                        stageInfos[i].Enable = true;
                    }
                }
                else if (gameInfo.GameMode == GameMode.Multi || gameInfo.GameMode == GameMode.Free)
                {
                    if (stageInfos[i].StageData.TrialMultiPlay)
                    {
                        stageInfos[i].Enable = true;
                    }
                }
            }
        }


        /// <summary>
        /// Writes each unlocked title into the dialog label named by
        /// parameters.AppearMusicaLabel[i]; labels at or past appearNum keep their text. The dialog
        /// then appears after the open delay.
        /// </summary>
        void BeginAppearMusica()
        {
            for (int i = 0; i < parameters.AppearMusicaLabel.Count; i++)
            {
                if (i < appearNum)
                {
                    UILocalizedTextNodeAdapter text = appearDialog.Adapters[parameters.AppearMusicaLabel[i]] as UILocalizedTextNodeAdapter;
                    text.SetText(appearMusicaTitle[i]);
                }
            }


            BeginDialog(DialogMode.AppearMusica);

        }

        /// <summary>
        /// Decision closes the unlock dialog through endDialogTimer after 1300 ms.
        /// </summary>
        private void AppearYes_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == (PadPressType)Hound.VirtualPad.Decision)
            {
                endDialogTimer = new Timer(1300.0f);
                endDialogTimer.Start();

                audioManager.PlaySE("Common", parameters.SE_Decide);
            }
        }

        /// <summary>
        /// FadeOut is set together with the 1000 ms timer, so when the timer expires Update picks
        /// the next scene and EndDialog leaves returnUI off.
        /// </summary>
        private void QuitYes_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == (PadPressType)Hound.VirtualPad.Decision)
            {
                endDialogTimer = new Timer(1000.0f);
                endDialogTimer.Start();
                fade.FadeType = FadeType.FadeOut;

                audioManager.PlaySE("Common", parameters.SE_Decide);
            }

        }

        /// <summary>
        /// Decision closes the quit dialog after 1300 ms and stays on this screen.
        /// </summary>
        private void QuitNo_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == (PadPressType)Hound.VirtualPad.Decision)
            {
                endDialogTimer = new Timer(1300.0f);
                endDialogTimer.Start();

                audioManager.PlaySE("Common", parameters.SE_Decide);
            }
        }

        /// <summary>
        /// Freezes the screen components, marks the dialog as open and waits HoldTime (500 ms)
        /// before OpenDialog shows it.
        /// </summary>
        void BeginDialog(DialogMode dialogMode)
        {
            this.jacketRing.UpdateEnable = false;
            this.levelWindow.UpdateEnable = false;
            this.profileWindow.UpdateEnable = false;
            this.etc.UpdateEnable = false;
            this.gradationBg.UpdateEnable = false;

            this.dialogClosed = false;

            this.dialogMode = dialogMode;

            this.openDialogTimer = new Timer(HoldTime);
            this.openDialogTimer.Start();
        }

        /// <summary>
        /// Clearing first makes the dialog replace returnUI and any other task; Save and None queue
        /// nothing.
        /// </summary>
        void OpenDialog(DialogMode dialogMode)
        {
            uimanager.Clear();

            switch (dialogMode)
            {
                case DialogMode.AppearMusica:
                    uimanager.AddTask(appearDialog);
                    break;
                case DialogMode.Quit:
                    uimanager.AddTask(quit);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unfreezes the components and marks the dialog as closed, so Update handles input again
        /// from the next frame.
        /// </summary>
        void EndDialog()
        {
            this.jacketRing.UpdateEnable = true;
            this.levelWindow.UpdateEnable = true;
            this.profileWindow.UpdateEnable = true;
            this.etc.UpdateEnable = true;
            this.gradationBg.UpdateEnable = true;

            this.dialogMode = DialogMode.None;

            this.dialogClosed = true;

            // During a fade-out the return UI is not restored, because the scene is about to
            // change.
            if (fade.FadeType != FadeType.FadeOut)
            {
                uimanager.Clear();
                uimanager.AddTask(returnUI);
            }
        }

        #region 入力処理

        /// <summary>
        /// 入力処理
        /// </summary>
        /// <param name="gametime"></param>
        /// <param name="gamePadState"></param>
        private void ProcInput(GameTime gametime, GamePadState gamePadState)
        {
            // Handlers run in priority order (select, change song, level), and the first one that
            // reports handling stops the rest for this frame. Nothing runs while the scene is
            // being left or while a fade effect runs.
            bool isSelected = false;

            if (nextscene != null || fade.IsEffect)
            {
                isSelected = true;
            }

            // 曲選択処理
            if (!isSelected && InputSelectSong(oldGamePadState, gamePadState))
            {
                isSelected = true;
            }

            // 曲変更処理
            if (!isSelected && InputChangeSong(gametime, oldGamePadState, gamePadState))
            {
                isSelected = true;
            }

            // レベル変更処理
            if (!isSelected && InputLevel(oldGamePadState, gamePadState))
            {
                isSelected = true;
            }
        }

        #endregion


        #region 曲・レベルの選択

        private bool keepDialogWatching = false;

        /// <summary>
        /// True while a stage's preview BGM plays in place of the scene BGM.
        /// </summary>
        bool watched = false;

        /// <summary>
        /// 曲の選択
        /// </summary>
        /// <param name="oldPadState"></param>
        /// <param name="gamePadState"></param>
        /// <returns></returns>
        private bool InputSelectSong(GamePadState oldPadState, GamePadState gamePadState)
        {
            // Aボタン確認
            if (enableSongSelect && profileWindow.GetState() == ProfileWindow.State.Visible)
            {
                // A counts only on the frame it goes down, and only while the profile window is
                // fully visible and the ring is stopped.
                if (oldPadState.Buttons.A != ButtonState.Pressed && gamePadState.Buttons.A == ButtonState.Pressed)
                {
                    // 選択不可であれば
                    if (!stageInfos[songIndex].Enable)
                    {
                        // A disabled stage only plays a sound; the scene stays.
                        audioManager.PlaySE("Common", parameters.SE_NotSelect);
                        return false;
                    }

                    StartGame();

                    // In Network mode this runs only on the host, and it also sets isSelect so
                    // that later host messages are ignored.
                    NetworkSendSelectSong();

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// 曲の変更
        /// </summary>
        /// <param name="oldPadState"></param>
        /// <param name="gamePadState"></param>
        private bool InputChangeSong(GameTime gameTime, GamePadState oldPadState, GamePadState gamePadState)
        {
            // Right is tested before Left, and a handled Right returns before Left is read.
            int prev = songIndex;

            // ループ入力確認
            for(int j = 0; j < 2; j++)
            {
                ALLOWBUTTON arrow;
                int diff = 0;
                bool right = false;

                if (j == 0)
                {
                    arrow = ALLOWBUTTON.Right;
                    diff = +1;
                    right = true;
                }
                else
                {
                    arrow = ALLOWBUTTON.Left;
                    diff = -1;
                    right = false;
                }

                int ret = CheckInputArrow(oldPadState, gamePadState, arrow);

                switch (ret)
                {
                    // 遷移
                    case 1:
                        if (enableSongSelect)
                        {
                            // 変更可能
                            int next = (songIndex + diff + stageInfos.Count) % stageInfos.Count;
                            ChangeProfile(prev, next);
                            // Stays false until CallBackStopJacket, so further presses wait for
                            // the ring to stop.
                            enableSongSelect = false;

                            // サウンド再生
                            audioManager.PlaySE("Common", parameters.SE_JacketRoll);
                            return true;
                        }
                        break;

                    case 2:
                        if (enableSongSelect)
                        {
                            // A held direction starts repeated rotation only once holdTimer,
                            // restarted in CallBackStopJacket, has run HoldTime.
                            if (holdTimer.Tick(gameTime))
                            {
                                // 長押し時は連続で回す
                                enableSongSelect = false;
                                Hold(true, right);
                                return true;
                            }
                        }
                        break;

                    case 3:
                        // 長押しをやめる
                        Hold(false, right);
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// 難易度の選択
        /// </summary>
        /// <param name="oldPadState"></param>
        /// <param name="gamePadState"></param>
        private bool InputLevel(GamePadState oldPadState, GamePadState gamePadState)
        {
            // Levels are clamped to 0..2; for example level 2 with Down gives Math.Min(2, 3) = 2,
            // so the level stays and no sound plays. This method always returns false.
            if (!enableSongSelect || levelWindow.GetState() != LevelWindow.State.Visible)
            {
                return false;
            }

            // ループ入力確認
            for (int i = 0; i < 2; i++)
            {
                ALLOWBUTTON arrow;
                int diff = 0;

                if (i == 0)
                {
                    arrow = ALLOWBUTTON.Up;
                    diff = -1;
                }
                else
                {
                    arrow = ALLOWBUTTON.Down;
                    diff = +1;
                }

                int ret = CheckInputArrow(oldPadState, gamePadState, arrow);

                switch (ret)
                {
                    // 遷移
                    case 1:
                        GameDifficultyType prev = levelWindow.Level;
                        levelWindow.Level = (GameDifficultyType)Math.Max(0, Math.Min(2, (int)levelWindow.Level + diff));
                        if (levelWindow.Level != prev)
                        {
                            // サウンド再生
                            audioManager.PlaySE("Common", parameters.SE_MusicaLevel);
                        }

                        // The host sends its current song and level on each new Up/Down press,
                        // even when the level did not change.
                        NetworkSendChangeSong();
                        break;
                }
            }

            return false;
        }

        #endregion


        #region ステージ切換処理

        /// <summary>
        /// プロフィールウィンドウの動作終了処理
        /// </summary>
        private void ResetProfileVisibleTimer()
        {
            // Stopped as well as reset, so the windows do not open until StartProfileVisibleTimer
            // runs again.
            profileVisibleTimer.Reset();
            profileVisibleTimer.Stop();
        }


        /// <summary>
        /// プロフィールウィンドウの動作開始処理
        /// </summary>
        private void StartProfileVisibleTimer()
        {
            profileVisibleTimer.Start();
        }


        /// <summary>
        /// 画面遷移発動処理
        /// </summary>
        private void ChangeProfile(int now, int next)
        {
            // Starts the rotation from now to next; songIndex does not change until the ring stops
            // and calls CallBackStopJacket.
            ResetProfileVisibleTimer();
            jacketRing.ChangeProfile(now, next);
            profileWindow.ChangeProfile(now, next);
            levelWindow.CloseWindow();
            
            // 演奏前BGM停止
            StopWatchBgm(true);
        }


        /// <summary>
        /// ジャケットリング停止時コールバック関数
        /// </summary>
        /// <param name="songIdx"></param>
        private void CallBackStopJacket(int songIdx)
        {
            // The only place where songIndex follows a rotation and where enableSongSelect turns
            // true again.
            songIndex = songIdx;
            StartProfileVisibleTimer();
            holdTimer.Reset();
            holdTimer.Start();
            enableSongSelect = true;
            profileWindow.SetProfile(stageInfos[songIndex]);


            // Undoes the UI freeze that Hold applies.
            uimanager.UpdateEnable = true;

            // On a client applying host data, isRecv is still true at this point, so the change is
            // not sent back.
            NetworkSendChangeSong();

            // 演奏前BGMは再開しない
        }


        private void Hold(bool on, bool right)
        {
            // Starting a hold stops the profile timer and the hold timer and freezes the UI
            // manager until the ring stops; releasing only ends the ring's hold and stops
            // holdTimer.
            if (on)
            {
                ResetProfileVisibleTimer();
                holdTimer.Stop();
                jacketRing.Hold(true, right);

                uimanager.UpdateEnable = false;
            }
            else
            {
                jacketRing.Hold(false, right);
                
                holdTimer.Stop();
            }
        }

        private void PlayWatchBgm()
        {
            // watched keeps the same preview from starting twice and tells StopWatchBgm that
            // something is playing.
            if (!watched)
            {
                watched = true;
                audioManager.Stop(parameters.BGM);
                audioManager.Play("Common", stageInfos[songIndex].StageData.WatchBgm);
            }
        }

        private void StopWatchBgm(bool resume)
        {
            if (watched)
            {
                watched = false;
                // Stops the preview of the current songIndex, so this must run before songIndex
                // moves; ChangeProfile calls it before the ring reports the new index.
                audioManager.Stop(stageInfos[songIndex].StageData.WatchBgm);
                if (resume)
                {
                    audioManager.Play("Common", parameters.BGM);
                }
            }
        }

        #endregion

        /// <summary>
        /// ステージ開始処理
        /// </summary>
        private void StartGame()
        {
            // サウンド再生
            audioManager.PlaySE("Common", parameters.SE_Decide);

            // 演奏前BGM再生停止
            StopWatchBgm(false);

            // プレイ情報設定
            gameInfo.ActiveStage = stageInfos[songIndex].FileName;
            // Stage file, difficulty and index reach PlayGameScene through gameInfo, and
            // Initialize reads StageNo back when this screen opens again.
            gameInfo.Difficulty = levelWindow.Level;
            gameInfo.StageNo = songIndex;

            // 次シーンへ移行
            fade.FadeType = FadeType.FadeOut;
            nextscene = new PlayGameScene(this.SceneManager);
        }

        /// <summary>
        /// Keeps the profile window in step with each repeated step of a held rotation.
        /// </summary>
        private void CallBackRepeatRotate(int now, int next)
        {
            profileWindow.RepeatRotate(now, next);
        }


        #region ネットワーク処理

        /// <summary>
        /// Network mode only. It creates the network component, replaces the stage flags with
        /// NetworkOpenStage, which needs at least stageInfos.Count entries, and clears recvData. A
        /// client also shows the SelectMusica window.
        /// </summary>
        private void NetworkInit()
        {
            if (gameInfo.GameMode != GameMode.Network)
            {
                return;
            }

            network = new StageSelectNetworkManager(Game, this);
            network.Initialize();
            Components.Add(network);

            for (int i = 0; i < stageInfos.Count; i++)
            {
                stageInfos[i].Enable = gameInfo.NetworkOpenStage[i];
            }


            recvData.Clear();

            if (!network.IsServer())
            {
                selectWindow = new UISceneAdapter(uidata.Scenes["SelectMusica"]);
                uimanager.AddTask(selectWindow);
            }

        }

        private void NetworkDelete()
        {
            if (network != null)
            {
                Components.Remove(network);
                network.Dispose();
                network = null;
            }
            if(selectWindow != null)
            {
                selectWindow.Dispose();
                selectWindow = null;
            }
        }


        /// <summary>
        /// Skipped while isRecv is set, so changes made while applying host data are not echoed.
        /// </summary>
        private void NetworkSendChangeSong()
        {
            if (gameInfo.GameMode != GameMode.Network || isRecv)
            {
                return;
            }

            network.SendChangeSong(songIndex, (int)levelWindow.Level);

        }

        /// <summary>
        /// Sets isSelect after sending, so later incoming change and select messages are ignored.
        /// </summary>
        private void NetworkSendSelectSong()
        {
            if (gameInfo.GameMode != GameMode.Network || isRecv)
            {
                return;
            }

            network.SendSelectSong(songIndex, (int)levelWindow.Level);
            isSelect = true;
        }

        /// <summary>
        /// Ignored once a selection has been made or when the values are out of range; otherwise it
        /// stores the change for ProcRecv.
        /// </summary>
        public void NetworkRecvChangeSong(int idx, int level)
        {
            if (gameInfo.GameMode != GameMode.Network || isSelect)
            {
                return;
            }

            if (!IsValidRecvParam(idx, level))
            {
                return;
            }

            recvData.type = 3;
            recvData.idx = idx;
            recvData.level = level;
        }

        /// <summary>
        /// Example: idx equal to stageInfos.Count or a level of 3 is rejected.
        /// </summary>
        private bool IsValidRecvParam(int idx, int level)
        {
            return idx >= 0 && idx < stageInfos.Count && level >= 0 && level <= 2;
        }

        public void NetworkRecvSelectSong(int idx, int level)
        {
            if (gameInfo.GameMode != GameMode.Network || isSelect)
            {
                return;
            }

            if (!IsValidRecvParam(idx, level))
            {
                return;
            }

            // Unlike a change, a received selection also sets isSelect, so no later message can
            // replace it.
            recvData.type = 4;
            recvData.idx = idx;
            recvData.level = level;

            isSelect = true;
        }

        /// <summary>
        /// Acts only when data is pending and the ring has stopped. A differing song starts a
        /// rotation and a differing level is set directly, both marking isRecv. The data stays
        /// pending and is checked again after the ring stops. Example: pending type 4 with idx 5
        /// while songIndex is 2 rotates the ring, and once it stops on 5 a later call finds no
        /// difference and calls StartGame.
        /// </summary>
        private bool ProcRecv()
        {
            if (gameInfo.GameMode != GameMode.Network)
            {
                return false;
            }

            // -1ではない場合，受け取ったパラメータである
            if (!recvData.IsClear() && jacketRing.GetState() == JacketRing.State.Stop)
            {
                isRecv = false;

                // 受け取った番号がちがったら変更する
                if (recvData.idx != songIndex)
                {
                    ChangeProfile(songIndex, recvData.idx);
                    isRecv = true;
                }

                // 難易度が違ったら変更する
                if (recvData.level != (int)levelWindow.Level)
                {
                    levelWindow.Level = (GameDifficultyType)recvData.level;
                    isRecv = true;
                }

                // Only when everything already matches is the data consumed; a type 4 message then
                // starts the stage.
                if (!isRecv)
                {
                    // 曲選択時で難易度が変化なしは始める
                    if (recvData.type == 4)
                    {
                        StartGame();
                    }

                    recvData.Clear();
                }
            }

            return isRecv;
        }

        /// <summary>
        /// On a network error, it shows a message box unless the scene is already being left.
        /// </summary>
        private void NetworkCheckError()
        {
            if (gameInfo.GameMode != GameMode.Network)
            {
                return;
            }

            if (this.network.IsError && nextscene == null)
            {
                String title = gameInfo.TextList["error11"];
                String text = gameInfo.TextList["error12"];
                String[] buttons = { gameInfo.TextList["error3"]};

                // Update stops while the guide is visible, and the callback then sets nextscene,
                // which ends these checks.
                Guide.BeginShowMessageBox(title, text, buttons, 0, MessageBoxIcon.Error, CallbackAlertMessageBox, null);
            }
        }

        /// <summary>
        /// Closes the message box, ends the session in Network mode and fades out to the title
        /// screen.
        /// </summary>
        private void CallbackAlertMessageBox(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);

            // セッションを解除してメイン画面へ
            if (gameInfo.GameMode == GameMode.Network)
            {
                this.network.KillSession();
            }

            nextscene = new TitleScene(this.SceneManager);
            fade.FadeType = FadeType.FadeOut;
        }

        /// <summary>
        /// isRecv marks changes made while applying host data; isSelect marks that a selection was
        /// sent or received.
        /// </summary>
        bool isRecv = false;
        bool isSelect = false;


        #endregion


        /// <summary>
        /// Save, AppearMusica and Quit are set by BeginDialog; EndDialog returns to None.
        /// </summary>
        enum DialogMode
        {
            None,
            Save,
            AppearMusica,
            Quit
        }
	}
}
