/*
 * Shows a help screen made of five UI pages (Controller, TouchAttack, Rule, Chain, Network) loaded
 * from UI/HelpUI, all driven by the first player's pad. Initialize fetches the required services,
 * builds the UI and background components and wires every page's Back and Next buttons. The
 * Controller page's Back and the Network page's Next start a fade-out and choose TitleScene as the
 * next scene. Every other button plays a cursor sound and restarts a timer that triggers a UI
 * redraw. Update issues the draw request when the timer fires, and switches scene only once the
 * fade has finished.
 */
using Abi_2.Player;
using Abi_2.PlayGame;
using Abi_2.Title;
using Abi_2.Utility;
using Hound.Scene;
using Hound.UI;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Abi_2_Library.Utility;
using Hound.Audio;

namespace Abi_2.Help
{
    public class HelpScene : Scene
    {
        /// <summary>
        /// This is the delay before the first UI draw request after the scene starts.
        /// </summary>
        private const float FirstDrawTime = 100f;
        /// <summary>
        /// This is the delay used for the redraw request after each page change.
        /// </summary>
        private const float ReDrawTime = 650f;
        private GameInfoService GameInfo;
        private UIManagerEx uimanager;
        private UIData uidata;
        private AudioManager audioManager;
        private UISceneAdapter ControllerScene;
        private UISceneAdapter TouchAttackScene;
        private UISceneAdapter RuleScene;
        private UISceneAdapter ChainScene;
        private UISceneAdapter NetworkScene;
        private ContentManager Content;
        private FadeComponent fade;
        private NotesBgComponent gradationBg;
        private UILayerComponent uiLayer;
        private Scene nextscene;
        private bool isExitMusics;
        //タイマー
        private Timer uiDrawTimer;




        public HelpScene(SceneManager manager)
            : base(manager)
        {
        }

        protected override void Initialize()
        {
            #region ゲームインスタンス

            // All three services are required. A missing one throws at once instead of failing
            // later in a button handler.
            PlayerManager playerman = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            if (playerman == null) { throw new System.Exception("プレイヤーマネージャが取得できませんでした。"); }

            audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
            if (audioManager == null) { throw new System.Exception("オーディオマネージャが取得できませんでした。"); }

            GameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            if (GameInfo == null) { throw new System.Exception("GameInfoが取得できませんでした。"); }

            #endregion


            // The scene's own ContentManager holds the UI data and is unloaded in Dispose.
            Content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            uimanager = new UIManagerEx(Game);
            this.Components.Add(uimanager);


            gradationBg = new NotesBgComponent(Game, true, 128f);
            this.Components.Add(gradationBg);

            //背景を作成
            uiLayer = new UILayerComponent(Game);
            // The layer pulls its textures from uimanager, so uimanager has to be created before
            // this assignment.
            uiLayer.TextureFunc = uimanager.GetTexture;

            this.Components.Add(uiLayer);


            #region UIデータ取得、UISceneアダプターの作成

            uidata = Content.Load<UIData>("UI/HelpUI");
            // The loaded text list is replaced by the game-wide one from GameInfoService.
            uidata.TextList = GameInfo.TextList;

            // Each of these page names must exist in the HelpUI data.
            ControllerScene = new UISceneAdapter(uidata.Scenes["Controller"]);
            TouchAttackScene = new UISceneAdapter(uidata.Scenes["TouchAttack"]);
            RuleScene = new UISceneAdapter(uidata.Scenes["Rule"]);
            ChainScene = new UISceneAdapter(uidata.Scenes["Chain"]);
            NetworkScene = new UISceneAdapter(uidata.Scenes["Network"]);
            #endregion

            #region PadIndexの設定

            // Every page is a single-player page bound to the pad of PlayerInfo[0].
            ControllerScene.PlayerCount = 1;
            ControllerScene.PadIndexs[0] = playerman.PlayerInfo[0].Index;
            TouchAttackScene.PlayerCount = 1;
            TouchAttackScene.PadIndexs[0] = playerman.PlayerInfo[0].Index;
            RuleScene.PlayerCount = 1;
            RuleScene.PadIndexs[0] = playerman.PlayerInfo[0].Index;
            ChainScene.PlayerCount = 1;
            ChainScene.PadIndexs[0] = playerman.PlayerInfo[0].Index;
            NetworkScene.PlayerCount = 1;
            NetworkScene.PadIndexs[0] = playerman.PlayerInfo[0].Index;
            // Only ControllerScene is added to the manager as a task. The other pages are passed
            // only to SetLinkScene below.
            uimanager.AddTask(ControllerScene);
            #endregion

            #region Sceneアダプターのスキャン

            UISceneAdapter.SetLinkScene(ControllerScene);
            UISceneAdapter.SetLinkScene(TouchAttackScene);
            UISceneAdapter.SetLinkScene(RuleScene);
            UISceneAdapter.SetLinkScene(ChainScene);
            UISceneAdapter.SetLinkScene(NetworkScene);

            #endregion

            #region イベントハンドラ登録

            ((UIButtonNodeAdapter)ControllerScene.Adapters["Back"]).PushEvent
                += new UIButtonCallBack(ControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)ControllerScene.Adapters["Next"]).PushEvent
                += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)TouchAttackScene.Adapters["Back"]).PushEvent
                += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)TouchAttackScene.Adapters["Next"]).PushEvent
                += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)RuleScene.Adapters["Back"]).PushEvent
                += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)RuleScene.Adapters["Next"]).PushEvent
                += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);

            ((UIButtonNodeAdapter)ChainScene.Adapters["Back"]).PushEvent
                += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)ChainScene.Adapters["Next"]).PushEvent
             += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);

            ((UIButtonNodeAdapter)NetworkScene.Adapters["Back"]).PushEvent
               += new UIButtonCallBack(OtherControllerSceneButton_PushEvent);
            ((UIButtonNodeAdapter)NetworkScene.Adapters["Next"]).PushEvent
                += new UIButtonCallBack(ControllerSceneButton_PushEvent);
            #endregion

            //フェードコンポーネント
            fade = new FadeComponent(Game);
            this.Components.Add(fade);
            // The scene opens with a fade-in. Update holds back any scene change while a fade is
            // running.
            fade.FadeType = FadeType.FadeIn;

            //アニメーションタイマー
            uiDrawTimer = new Timer(FirstDrawTime);
            //アニメーション開始
            uiDrawTimer.Start();
        }

        /// <summary>
        /// uidata is disposed before Content.Unload, which then releases the assets the content
        /// manager loaded.
        /// </summary>
        protected override void Dispose()
        {
            if (fade != null)
            {
                this.Components.Remove(fade);
                fade.Dispose();
                fade = null;
            }
            if (uidata != null)
            {
                uidata.Dispose();
                uidata = null;
            }
            if (uimanager != null)
            {
                this.Components.Remove(uimanager);
                uimanager.Dispose();
                uimanager = null;
            }
            if (gradationBg != null)
            {
                this.Components.Remove(gradationBg);
                gradationBg.Dispose();
                gradationBg = null;
            }

            if (Content != null)
            {
                Content.Unload();
                Content.Dispose();
                Content = null;
            }
        }

        protected override void Update(Microsoft.Xna.Framework.GameTime gametime)
        {
            //ガイド表示中は入力判定処理も行わない
            if (Guide.IsVisible)
            {
                // While the system guide is open, nothing runs: the timer is not ticked and no
                // scene change happens.
                return;
            }


            //リクエストを発行
            if (uiDrawTimer.Tick(gametime))
            {
                // Stopping the timer makes each start produce exactly one draw request.
                uiDrawTimer.Stop();
                uimanager.DrawRequest = true;
            }



            //フェードが終わるまではシーン遷移しない
            if (fade.IsFade == false)
            {
                // A pending next scene takes priority, and the method returns at once. Exiting the
                // game is checked only when no next scene is set.
                if (nextscene != null) { this.SceneManager.ChangeScene(nextscene); return; }
                //シーン転換がなく、強制終了度新なら強制終了
                if (isExitMusics)
                {
                    this.Game.Exit();
                }
            }
        }

        protected override void Draw(Microsoft.Xna.Framework.GameTime gametime)
        {

        }

        private void ControllerSceneButton_PushEvent(object sender, ref UIPushEventArg arg)
        {
            // Only Decision and Enter presses react. Other press types are ignored.
            if (arg.Type == PadPressType.Decision || arg.Type == PadPressType.Enter)
            {
                // The title scene is only stored here. Update switches to it once the fade-out has
                // finished.
                fade.FadeType = FadeType.FadeOut;
                nextscene = new TitleScene(SceneManager);
                audioManager.PlaySE("Common", "SE_02_Cursor");
            }
        }

        /// <summary>
        /// コントローラー説明以外へのページャーボタンイベント
        /// </summary>
        private void OtherControllerSceneButton_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == PadPressType.Decision || arg.Type == PadPressType.Enter)
            {
                audioManager.PlaySE("Common", "SE_02_Cursor");

                //アニメーションタイマーチェック
                if (uiDrawTimer.CheckEnable() == true)
                {
                    //アニメーションが終了していた場合、1フレームだけリクエストを発行する
                    uimanager.DrawRequest = true;
                }

                // The timer restarts from zero with ReDrawTime, so one more draw request follows
                // after that delay, even if the previous wait was still running.
                uiDrawTimer.Reset(0.0f, ReDrawTime);
                uiDrawTimer.Start();
            }
        }

    }
}
