/*
 * Runs one play session. Initialize fetches the player, audio, media and game-info services, loads
 * the active stage at the chosen difficulty, registers the stage, fade, pad triggers and UI as
 * components, registers visualizer factories by name, and wires up the pause and game-over menus.
 * Every Update pauses the scene while the system guide is open, turns sign-out and network errors
 * into a message box whose callback heads to the title screen, and handles the Start and B
 * buttons. When the stage ends it picks NextScene, fades out, and switches scenes only after the
 * fade finishes. Every pause change goes through SetPause, which enforces a minimum interval
 * between toggles and mirrors the state to the stage and the network.
 */
using System;
using Microsoft.Xna.Framework;
using Hound.Scene;
using Hound.UI;
using Hound.Text;
using Hound.Audio;
using Hound.Input;
using Abi_2.Player;
using Abi_2.Stage;
using Abi_2_Library.Stage;
using Abi_2_Library.Media;
using Abi_2.Title;
using Abi_2.StageSelect;
using Abi_2.GameResult;
using Abi_2.Utility;

using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Abi_2.Visualizer.Bone;
using Abi_2.Visualizer.Hexa;
using Abi_2.Visualizer.MirrorBall;
using Abi_2.Visualizer.Butterfly;
using Abi_2.Visualizer.Laser;
using Abi_2.Visualizer.Gear;

namespace Abi_2.PlayGame
{
    /// <summary>
    /// ゲーム本編のシーン
    /// 音楽ステージの場合もこちら
    /// </summary>
    public class PlayGameScene : Scene
    {
        // エラー出力後のポーズ解除間隔
        private const Int32 PauseInterval = 1000;

        private PlayerManager playermanager;
        /// <summary>
        /// メニュー用UIマネージャ
        /// </summary>
        private UIManager uimanager;
        private UIData uidata;
        private LocalizedTextDictionary TextList;
        /// <summary>
        /// ポーズ画面のシーン
        /// </summary>
        private UISceneAdapter PauseMenuScene;
        /// <summary>
        /// ゲームオーバー画面のシーン
        /// </summary>
        private UISceneAdapter GameOverMenuScene;

        /// <summary>
        /// オーディオマネージャ
        ///  SE呼び出し用に取得
        /// </summary>
        private AudioManager audioManager;

        /// <summary>
        /// 非ログイン状態になった時に呼ばれるイベントハンドラ
        /// </summary>
        private EventHandler<SignedOutEventArgs> signedOutEvent;
        /// <summary>
        /// ゲーム本編管理用クラス
        ///  演奏者のノーツや音楽ステージのサイリウムを管理する
        /// </summary>
        private Stage.Stage stage;
        /// <summary>
        /// ムービー再生用クラス
        /// </summary>
        private MediaPlayer mediaplayer;
        /// <summary>
        /// リソース管理用クラス
        /// </summary>
        private ContentManager Content;
        /// <summary>
        /// 画面のフェードイン/フェードアウト用
        /// </summary>
        private FadeComponent fade;

        /// <summary>
        /// ゲームの設定を受け渡しするサービス
        /// </summary>
        private GameInfoService GameInfo;

        /// <summary>
        /// シーン自身で使用する方向ボタン用トリガー
        /// </summary>
        private PadTrigger Padtriger1;
        /// <summary>
        /// シーン自身で使用する方向ボタン用トリガー
        /// </summary>
        private PadTrigger Padtriger2;

        // シーンの状態
        // ステージリセット中かどうか
        private Boolean IsReset;
        // ネットワーク関係でエラーか
        private Boolean IsError;
        // ゲームオーバーか
        private Boolean IsGameOver;
        // ポーズ切替の間隔
        private Int32 PauseIntervalCount;

        // 次に遷移するシーン
        private Scene NextScene;

        /// <summary>
        /// ゲーム本編管理用クラス
        /// </summary>
        public Stage.Stage Stage
        {
            get { return stage; }
        }

        /// <summary>
        /// ネットワーク管理用クラス
        /// </summary>
        public StageNetworkManager Network
        {
            get { return stage.Network; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager"></param>
        public PlayGameScene(SceneManager manager)
            : base(manager)
        {

        }

        /// <summary>
        /// シーンの初期化
        /// </summary>
        protected override void Initialize()
        {
            // PlayerManagerの取得
            playermanager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            // PlayerManager and AudioManager are required, and Initialize throws at once if either
            // service is missing.
            if (playermanager == null)
            {
                throw new InvalidOperationException("PlayerManagerが見つかりません");
            }

            //オーディオマネージャの取得
            audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
            if (audioManager == null)
            {
                throw new Exception("オーディオマネージャが取得できませんでした。");
            }

            //======================ロード関係======================
            Content = new ContentManager(Game.Services);
            Content.RootDirectory = Game.Content.RootDirectory;

            //動画プレーヤーの取得
            mediaplayer = Game.Services.GetService(typeof(MediaPlayer)) as MediaPlayer;

            GameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;

            // MediaPlayerが登録されていなかったら停止する
            if (mediaplayer == null)
            {
                throw new InvalidOperationException("MediaPlayerがサービスに登録されていません。");
            }

            // ステージのロード
            StageData stagedata = Content.Load<StageData>(GameInfo.ActiveStage);
            // ステージデータはゲームステートにより変わるので上書きしておく
            stagedata.GameLevel = (int)GameInfo.Difficulty;

            // シーンが持つ方向ボタンのトリガー
            Padtriger1 = new PadTrigger(Game, playermanager.PlayerInfo[0].Index);
            // The second trigger is created only in Multi mode and stays null otherwise. Every
            // read of Padtriger2 in Update and UpdatePause is inside a Multi-mode branch.
            if( GameInfo.GameMode == GameMode.Multi )
            {
                Padtriger2 = new PadTrigger(Game, playermanager.PlayerInfo[1].Index);
            }
            Components.Add(Padtriger1);
            Components.Add(Padtriger2);
            // ステージの初期化
            stage = new Stage.Stage(Game, stagedata, this );
            Components.Add(stage);

            fade = new FadeComponent(Game);
            fade.FadeType = FadeType.FadeIn;
            Components.Add(fade);

            // Each factory delegate is registered under a string key. Any stage data that selects
            // a visualizer by name has to use exactly these strings.
            stage.AddVisualizer("TestVisualizer3", new Stage.Visualizer.CreateFunction( Visualizer.TestVisualizer3.CreateVisualizer ));
            stage.AddVisualizer("BoneVisualizer", new Stage.Visualizer.CreateFunction( Visualizer.Bone.BoneVisualizer.CreateVisualizer ));
            stage.AddVisualizer("HexaVisualizer", new Stage.Visualizer.CreateFunction(Visualizer.Hexa.HexaVisualizer.CreateVisualizer));
            stage.AddVisualizer("MirrorBallVisualizer", new Stage.Visualizer.CreateFunction( Visualizer.MirrorBall.MirrorBallVisualizer.CreateVisualizer ));
            stage.AddVisualizer("ButterflyVisualizer", new Stage.Visualizer.CreateFunction( Visualizer.Butterfly.ButterflyVisualizer.CreateVisualizer ));
            stage.AddVisualizer("LaserVisualizer", new Stage.Visualizer.CreateFunction(Visualizer.Laser.LaserVisualizer.CreateVisualizer));
            stage.AddVisualizer("GearVisualizer", new Stage.Visualizer.CreateFunction(Visualizer.Gear.GearVisualizer.CreateVisualizer));

            //======================UI関係の初期化======================
            uimanager = new UIManager(Game);
            Components.Add(uimanager);

            // 文字列リストの読み込み
            TextList = Content.Load<LocalizedTextDictionary>("Text/Textlist");

            // UIデータの読み込み
            uidata = Content.Load<UIData>("UI/PauseUI");
            uidata.TextList = TextList;
            // シーンの登録
            PauseMenuScene = new UISceneAdapter(uidata.Scenes["PauseMenu"]);
            // メニュー内のボタンイベント登録
            (PauseMenuScene.Adapters["Resume"] as UIButtonNodeAdapter).PushEvent += Resume_PushEvent;
            (PauseMenuScene.Adapters["Retry"] as UIButtonNodeAdapter).PushEvent += Retry_PushEvent;
            (PauseMenuScene.Adapters["New"] as UIButtonNodeAdapter).PushEvent += NewGame_PushEvent;
            (PauseMenuScene.Adapters["quit"] as UIButtonNodeAdapter).PushEvent += QuitGame_PushEvent;

            // シーンの登録
            GameOverMenuScene = new UISceneAdapter(uidata.Scenes["GameOverMenu"]);
            // ボタンイベント登録
            (GameOverMenuScene.Adapters["Retry"] as UIButtonNodeAdapter).PushEvent += Retry_PushEvent;
            (GameOverMenuScene.Adapters["New"] as UIButtonNodeAdapter).PushEvent += NewGame_PushEvent;
            (GameOverMenuScene.Adapters["quit"] as UIButtonNodeAdapter).PushEvent += QuitGame_PushEvent;

            // Both menus share the same cursor, open and close sound handlers.
            PauseMenuScene.ChangeFocusEvent += Scene_ChangeFocusEvent;
            PauseMenuScene.TransFromCallBack += Scene_TransFromCallBack;
            PauseMenuScene.TransToCallBack +=Scene_TransToCallBack;

            GameOverMenuScene.ChangeFocusEvent += Scene_ChangeFocusEvent;
            GameOverMenuScene.TransFromCallBack +=Scene_TransFromCallBack;
            GameOverMenuScene.TransToCallBack +=Scene_TransToCallBack;

            // PlayerIndex変換用のパッドインデックスを登録
            if( GameInfo.GameMode == GameMode.Multi )
            {
                PauseMenuScene.PlayerCount = 2;
                PauseMenuScene.PadIndexs[0] = playermanager.PlayerInfo[0].Index;
                PauseMenuScene.PadIndexs[1] = playermanager.PlayerInfo[1].Index;
                GameOverMenuScene.PlayerCount = 2;
                GameOverMenuScene.PadIndexs[0] = playermanager.PlayerInfo[0].Index;
                GameOverMenuScene.PadIndexs[1] = playermanager.PlayerInfo[1].Index;
            }
            else
            {
                PauseMenuScene.PlayerCount = 1;
                PauseMenuScene.PadIndexs[0] = playermanager.PlayerInfo[0].Index;
                GameOverMenuScene.PlayerCount = 1;
                GameOverMenuScene.PadIndexs[0] = playermanager.PlayerInfo[0].Index;
            }

            // ログアウトが発生したらゲームオーバー画面
            signedOutEvent = new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            SignedInGamer.SignedOut += signedOutEvent;
        }

        /// <summary>
        /// シーンの後始末
        /// </summary>
        protected override void Dispose()
        {
            // Unsubscribes first, so that a sign-out during teardown cannot set IsError on a scene
            // that is being dismantled.
            SignedInGamer.SignedOut -= signedOutEvent;

            if (fade != null)
            {
                // The fade is removed from Components before it is disposed, so it is no longer
                // updated or drawn afterwards.
                Components.Remove(fade);
                fade.Dispose();
                fade = null;
            }
            if (stage != null)
            {
                stage.Dispose();
                stage = null;
            }

            if (uidata != null)
            {
                uidata.Dispose();
                uidata = null;
            }

            if (uimanager != null)
            {
                uimanager.Dispose();
                uimanager = null;
            }

            if (Content != null)
            {
                // Unload releases every asset this scene's ContentManager loaded, including the
                // stage and UI data.
                Content.Unload();
                Content.Dispose();
            }
        }

        /// <summary>
        /// Per frame, guide handling comes first, then the error message boxes, then pad index
        /// refresh. Stage-state transitions and pause input are handled only while no fade is
        /// running.
        /// </summary>
        protected override void Update(GameTime gametime)
        {
            //ガイドが表示中だった場合、ポーズ状態にして、ガイドが消えたらポーズを解除する
            if (Guide.IsVisible)
            {
                // SetPause may refuse while the toggle interval is still running; the frame then
                // returns anyway, and the pause is tried again on the next frame.
                if (!IsPause)
                {
                    SetPause(true);
                }
                return;
            }

            // Counts down in milliseconds, and SetPause works only once the count reaches 0 or
            // below. At 60 fps each frame subtracts (int)16.67, which is 16, so 1000 ms takes 63
            // frames. Frames that return early while the guide is open do not count down.
            PauseIntervalCount -= (int)gametime.ElapsedGameTime.TotalMilliseconds;

            // IsError is set by the sign-out handler and cleared right after the box is requested,
            // so each sign-out shows one box.
            if (IsError)//エラー
            {
                GameInfoService GameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
                if (GameInfo == null)
                {
                    throw new InvalidOperationException("GameInfoServiceが見つかりません");
                }

                String title = GameInfo.TextList["error1"];
                String message = GameInfo.TextList["error7"];
                String button = GameInfo.TextList["error3"];

                String[] buttons = { button };

                Guide.BeginShowMessageBox(title, message, buttons, 0,MessageBoxIcon.Error,new AsyncCallback(CallbackAlertMessageBox),null);

                IsError = false;
            }
            else if( Network != null && Network.IsError && NextScene == null )
            {
                GameInfoService GameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
                if (GameInfo == null)
                {
                    throw new InvalidOperationException("GameInfoServiceが見つかりません");
                }

                String title = GameInfo.TextList["error1"];
                String message = GameInfo.TextList["error12"];
                String button = GameInfo.TextList["error3"];

                String[] buttons = { button };

                Guide.BeginShowMessageBox(title, message, buttons, 0,MessageBoxIcon.Error,new AsyncCallback(CallbackAlertMessageBox),null);
            }

            // PlayerIndexを再取得
            // 挿入されただけでindexが切り替わってしまう場合があるので
            if (playermanager.PlayerInfo[0] != null)
            {
                PauseMenuScene.PadIndexs[0] = playermanager.PlayerInfo[0].Index;
            }
            if (playermanager.PlayerInfo[1] != null)
            {
                PauseMenuScene.PadIndexs[1] = playermanager.PlayerInfo[1].Index;
            }

            // フェード中の更新はスキップ
            if (!fade.IsFade)
            {
                // ステージが終了状態になったら、リザルト画面に移行する
                if (stage != null)
                {
                    // Exiting takes two passes. The first pass with NextScene unset picks the next
                    // scene and starts a fade-out from level 0. A later pass, after the fade
                    // completes, calls ChangeScene. The return means pause input is ignored while
                    // exiting.
                    if (stage.State == StageState.Exited || stage.State == StageState.Error)
                    {
                        if (NextScene == null)
                        {
                            if (stage.State == StageState.Error)
                            {
                                // A stage error always leads back to the title screen.
                                NextScene = new TitleScene( SceneManager );
                                fade.FadeType = FadeType.FadeOut;
                                fade.FadeLevel = 0;
                            }
                            else if (stage.State == StageState.Exited)
                            {
                                if (Network != null)
                                {
                                    // Setting IsSyncScore sends this side's score once; reading it
                                    // is true once the partner's score has arrived.
                                    Network.IsSyncScore = true;
                                }

                                // ネットワーク対戦の場合、リザルト同期が終了するまで終了しない
                                if ((Network != null && Network.IsSyncScore == true) || GameInfo.GameMode != GameMode.Network)
                                {
                                    // SetScore assigns NextScene, so later frames take the
                                    // ChangeScene branch once the fade-out has finished.
                                    SetScore();
                                    fade.FadeType = FadeType.FadeOut;
                                    fade.FadeLevel = 0;
                                }
                            }
                        }
                        else
                        {
                            SceneManager.ChangeScene(NextScene);
                        }
                        return;
                    }

                    // This check repeats every frame while the stage is in game over. SetGameOver
                    // only takes effect when the scene is not paused, so an open pause menu delays
                    // the game-over menu until it is closed.
                    if (stage.State == StageState.GameOver && !IsReset)
                    {
                        SetGameOver();
                    }
                    else if (!IsReset && stage.State != StageState.GameOver && stage.State != StageState.GameOverWait)
                        if (stage.State != StageState.ExitWait && stage.State != StageState.Exited)
                        {
                            if (GameInfo.GameMode == GameMode.Multi)
                            {
                                if (Padtriger1.IsPress(Buttons.Start) || Padtriger2.IsPress(Buttons.Start))
                                {
                                    SetPause(!IsPause);
                                }
                            }
                            else
                            {
                                if (Padtriger1.IsPress(Buttons.Start))
                                {
                                    SetPause(!IsPause);
                                }
                            }
                        }
                }

                // ポーズ中はポーズ画面を更新する
                if( IsPause )
                {
                    UpdatePause();
                }
                else if( IsReset )//ゲームリセット
                {
                    // stage.Reset() is polled every frame until it returns true. The fade-out
                    // started in Reset then turns back into a fade-in.
                    if( stage.Reset())
                    {
                        IsReset = false;
                        fade.FadeType = FadeType.FadeIn;
                    }
                }
                else
                {
                    // Restores FadeIn after an unpause, which replaces the fixed dim level that
                    // UpdatePause applies.
                    fade.FadeType = FadeType.FadeIn;
                }
            }
        }

        private void UpdatePause()
        {
            // Holds the screen at half the fade time while paused; if FadeTime were 60, the level
            // would stay at 30.
            fade.FadeType = FadeType.Fixed;
            fade.FadeLevel = fade.FadeTime / 2;
            // B closes only the pause menu. The game-over menu has to be left through its Retry,
            // New or quit buttons.
            if (!IsGameOver)
            {
                if (GameInfo.GameMode == GameMode.Multi)
                {
                    if (Padtriger1.IsPress(Buttons.B) || Padtriger2.IsPress(Buttons.B))
                    {
                        SetPause(false);
                    }
                }
                else
                {
                    if (Padtriger1.IsPress(Buttons.B))
                    {
                        SetPause(false);
                    }
                }
            }
        }

        protected override void Draw(GameTime gametime)
        {

        }

        /// <summary>
        /// ゲームをリセットします
        /// </summary>
        public void Reset()
        {
            // Clears IsGameOver so that B can close later pause menus again. Setting IsReset makes
            // Update keep polling stage.Reset until it reports completion.
            IsReset = true;
            IsGameOver = false;
            stage.Reset();
            fade.FadeType = FadeType.FadeOut;
        }

        /// <summary>
        /// ゲームを中止する
        /// </summary>
        public void QuitGame()
        {
            // Starts a fade-out toward the title screen and ends the network session. The scene
            // change itself happens in Update, once the stage state is Exited or Error and the
            // fade has finished.
            stage.ExitStage();
            NextScene = new TitleScene(SceneManager);
            fade.FadeType = FadeType.FadeOut;
            fade.FadeLevel = 0;
            if (Network != null)
            {
                Network.KillSession();
            }
        }
        
        /// <summary>
        /// ゲームをやめて曲選択に戻る
        /// </summary>
        public void ReturnSelect()
        {
            // Works the same way as QuitGame but leads to stage select and leaves the network
            // session open. The button handler sends SendNewGame separately.
            stage.ExitStage();
            NextScene = new StageSelectScene(SceneManager, true);
            fade.FadeType = FadeType.FadeOut;
            fade.FadeLevel = 0;
        }

        /// <summary>
        /// ポーズ/解除を行う
        /// </summary>
        /// <param name="flag"></param>
        public void SetPause(Boolean flag)
        {
            // This public toggle also sends the new state to the partner, whereas SetLocalPause
            // changes only this side.
            SetPause(flag, true);
        }

        /// <summary>
        /// ローカルのみでポーズ/解除を行う
        /// (ネットワーク対戦でゲスト演奏終了時に使用する)
        /// </summary>
        /// <param name="flag"></param>
        public void SetLocalPause(Boolean flag)
        {
            SetPause(flag, false);
        }

        /// <summary>
        /// ポーズ/解除を行う
        /// </summary>
        /// <param name="flag"></param>
        private void SetPause(Boolean flag, Boolean isnetwork)
        {
            // ステージがエラーを起こしていたらポーズはできない
            if (flag != IsPause && stage.State != StageState.Error && PauseIntervalCount <= 0)
            {
                // 解除
                if (!flag)
                {
                    // Unpausing closes the pause menu with the ReturnIn transition preset.
                    PauseMenuScene.ChangeScene(null, Hound.UI.NamedFramePresetType.ReturnIn);

                    // 戻る音を再生
                    audioManager.PlaySE("Common", "SE_01_Cancel");
                }
                else
                {
                    // Pausing opens the pause menu by adding it to the UI manager as a task.
                    uimanager.AddTask(PauseMenuScene);

                    // 決定音を再生
                    audioManager.PlaySE("Common", "SE_00_Decide_re");
                }

                if (isnetwork && Network != null)
                {
                    // ネットワーク対戦の場合、ポーズ情報を送信する
                    Network.SendPauseState(flag);
                }

                // ポーズ間隔のカウンタを設定する
                PauseIntervalCount = PauseInterval;
                IsPause = flag;
                stage.IsPause = IsPause;
            }
        }

        /// <summary>
        /// ゲームオーバー処理
        /// </summary>
        public void SetGameOver()
        {
            // This path skips the toggle interval and the network message. Because it sets
            // IsPause, repeat calls from Update are no-ops after the first one succeeds.
            if (!IsPause)
            {
                uimanager.AddTask(GameOverMenuScene);

                // 決定音を再生
                audioManager.PlaySE("Common", "SE_00_Decide_re");
                
                IsPause = true;
                stage.IsPause = true;
                IsGameOver = true;
            }
        }

        /// <summary>
        /// Xbox360のログアウト時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // The flag is handled on the next unguided Update, which shows the error box. Both
            // player slots are released.
            IsError = true;
            playermanager.LeavePlayer( PlayerIndex.One);
            playermanager.LeavePlayer( PlayerIndex.Two);
        }

        /// <summary>
        /// エラーガイド終了時のコールバック
        /// </summary>
        void CallbackAlertMessageBox(IAsyncResult result)
        {
            // EndShowMessageBox completes the asynchronous call, and the callback then runs the
            // same exit path as QuitGame, ending at the title screen.
            Guide.EndShowMessageBox(result);
            if (Network != null)
            {
                Network.KillSession();
            }

            stage.ExitStage();
            NextScene = new TitleScene(SceneManager);
            fade.FadeType = FadeType.FadeOut;
            fade.FadeLevel = 0;
        }

        /// <summary>
        /// 戻るボタンがクリックされた
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        void Resume_PushEvent(Object sender, ref UIPushEventArg arg)
        {
            // Only Click presses act; every other press type is ignored.
            if (arg.Type == PadPressType.Click)
            {
                // 戻る音を再生
                audioManager.PlaySE("Common", "SE_00_Decide_re");

                SetPause(false);
            }
        }

        /// <summary>
        /// リトライボタンがクリックされた
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        void Retry_PushEvent(Object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == PadPressType.Click)
            {
                // 決定音を再生
                audioManager.PlaySE("Common", "SE_00_Decide_re");

                // The menu is unpaused before the reset, and SendReset then asks the partner to
                // reset as well.
                SetPause(false);
                Reset();
                if (Network != null)
                {
                    Network.SendReset();
                }
            }
        }

        /// <summary>
        /// 曲選択ボタンがクリックされた
        /// </summary>
        void NewGame_PushEvent(Object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == PadPressType.Click)
            {
                // 決定音を再生
                audioManager.PlaySE("Common", "SE_00_Decide_re");

                // The local action happens first, and the partner is notified afterwards.
                ReturnSelect();
                if (Network != null)
                {
                    Network.SendNewGame();
                }
            }
        }

        /// <summary>
        /// ゲーム終了ボタンがクリックされた
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        void QuitGame_PushEvent(Object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == PadPressType.Click)
            {
                // 決定音を再生
                audioManager.PlaySE("Common", "SE_00_Decide_re");

                // QuitGame already ends the session with KillSession; SendQuit is sent after it.
                QuitGame();
                if (Network != null)
                {
                    Network.SendQuit();
                }
            }
        }

        /// <summary>
        /// シーンのノードフォーカス変更時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void Scene_ChangeFocusEvent(Object sender, ref UIPushEventArg arg)
        {
            // カーソル音を再生
            audioManager.PlaySE("Common", "SE_02_Cursor");
        }

        /// <summary>
        /// シーンの遷移開始時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void Scene_TransFromCallBack(Object sender, ref UIPushEventArg arg)
        {
            // 登場音を再生
            audioManager.PlaySE("Common", "SE_03_Open_re");
        }

        /// <summary>
        /// シーンの遷移終了時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void Scene_TransToCallBack(Object sender, ref UIPushEventArg arg)
        {
            // 退場音を再生
            audioManager.PlaySE("Common", "SE_04_Close_re");
        }

        /// <summary>
        /// スコア構造体に変換してResultSceneへ受け渡す
        /// </summary>
        private void SetScore()
        {
            // Index 0 holds player 1 and index 1 holds player 2. Multi and Network modes need a
            // second entry in stage.PlayerList. Player 1's TimeBonus comes from the stage, while
            // player 2's comes from its player entry.
            ScoreInfo[] Infos;
            if ( GameInfo.GameMode == GameMode.Multi || GameInfo.GameMode == GameMode.Network )
            {
                Infos = new ScoreInfo[2];
                // プレイヤー2の情報
                Infos[1] = new ScoreInfo();
                Infos[1].Score = stage.PlayerList[1].TotalScore;
                Infos[1].TwoChainCount = stage.PlayerList[1].TwoChainCount;
                Infos[1].ThreeChainCount = stage.PlayerList[1].ThreeChainCount;
                Infos[1].FourChainCount = stage.PlayerList[1].FourChainCount;
                Infos[1].Max_SSCount = stage.PlayerList[1].MAXSS;
                Infos[1].PerCussionScore = stage.PlayerList[1].PerCussionScore;
                Infos[1].IsNotInterrupted = stage.IsNotInterrupted;
                Infos[1].CatchSepCount = stage.PlayerList[1].CatchSepCount;
                Infos[1].TimeBonus = stage.PlayerList[1].TimeBonus;
            }
            else
            {
                Infos = new ScoreInfo[1];
            }
            // プレイヤー1の情報
            Infos[0] = new ScoreInfo();
            Infos[0].Score = stage.PlayerList[0].TotalScore;
            Infos[0].TwoChainCount = stage.PlayerList[0].TwoChainCount;
            Infos[0].ThreeChainCount = stage.PlayerList[0].ThreeChainCount;
            Infos[0].FourChainCount = stage.PlayerList[0].FourChainCount;
            Infos[0].Max_SSCount = stage.PlayerList[0].MAXSS;
            Infos[0].PerCussionScore = stage.PlayerList[0].PerCussionScore;
            Infos[0].CatchSepCount = stage.PlayerList[0].CatchSepCount;
            Infos[0].TimeBonus = stage.TimeBonus;
            Infos[0].IsNotInterrupted = stage.IsNotInterrupted;

            // Setting NextScene makes Update call ChangeScene once the fade-out started by the
            // caller has completed.
            NextScene = new ResultScene(SceneManager, Infos, stage.IsGameClear);
        }
    }
}
