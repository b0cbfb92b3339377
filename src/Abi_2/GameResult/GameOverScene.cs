/*
 * Shows the game-over screen with a background sprite and a Retry/Quit menu. Initialize fetches
 * shared services, adds a sprite manager, fade, UI manager and state component to the scene, and
 * loads this scene's assets through its own ContentManager. The state component steps through
 * Init, which places the background, then Effect, which queues the menu, then Menu, which waits. A
 * button press starts a fade-out and sets nextscene, and UpdateMenu switches to that scene once
 * the fade stops. Dispose releases the managers and the private content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Hound.Utility;
using Hound.Graphics.Sprite;
using Hound.UI;
using Hound.Audio;
using Hound.Graphics;
using Hound.Scene;
using Abi_2.PlayGame;
using Abi_2.Utility;
using Abi_2.Player;

namespace Abi_2.GameResult
{
    public class GameOverScene : Scene
    {
        //コンテンツ一括破棄
        private ContentManager content;

        //オーディオマネージャ
        private AudioManager audioManager;

        //画像管理
        //背景の画像管理
        private SpriteManager SpriteManager;
        private SpriteSceneData SpriteEffectData;
        
        //メニューUI管理
        private UIManager uimanager;
        private UIData uidata;
        private UISceneAdapter MenuScene;

        //状態遷移マネージャ
        private StateComponent<GameOverState> statemanager;

        //フェードマネージャ
        private FadeComponent fade;

        //情報サービス
        private GameInfoService GameInfo;

        //次のシーン
        private Scene nextscene;

        public enum GameOverState
        {
            Init,
            Effect,
            Menu,
        }

        public GameOverScene (SceneManager manager) : base (manager)
        {
        }

        protected override void Initialize()
        {
            // A missing PlayerManager or AudioManager ends initialisation with an exception.
            PlayerManager playerManager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            if (playerManager == null) { throw new InvalidOperationException("PlayerManagerが見つかりません"); }

            GameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;

            //オーディオマネージャが取得できなかった場合はエラーを出す
            audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
            if (audioManager == null)
            {
                throw new Exception("オーディオマネージャが取得できませんでした。");
            }


            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;

            //背景画像
            SpriteManager = new SpriteManager(Game);
            Components.Add(SpriteManager);
            SpriteEffectData = content.Load<SpriteSceneData>("UI/GameOverUIScene");

            //フェード
            fade = new FadeComponent(Game);
            Components.Add(fade);
            // A fresh FadeComponent starts at level 1000 with fade time 1000, which is fully
            // black, so FadeIn brightens the screen over about 1000 ms of elapsed game time.
            fade.FadeType = FadeType.FadeIn;

            //メニュー
            uimanager = new UIManager(Game);
            Components.Add(uimanager);
            uidata = content.Load<UIData>("UI/GameOverUI");

            //UIのText情報を初期化
            uidata.TextList = this.GameInfo.TextList;

            // Built here but only handed to uimanager in UpdateEffect. The button adapters are
            // looked up by the names Retry and Quit and then cast, so the UI data must provide
            // button nodes under those names.
            MenuScene = new UISceneAdapter((NodeData)(uidata.Scenes["ResultMenu"]));
            MenuScene.PlayerCount = 1;
            MenuScene.PadIndexs[0] = playerManager.PlayerInfo[0].Index;
            ((UIButtonNodeAdapter)(MenuScene.Adapters["Retry"])).PushEvent += Retry_PushEvent;
            ((UIButtonNodeAdapter)(MenuScene.Adapters["Quit"])).PushEvent += QUIT_PushEvent;
            MenuScene.PlayerCount = 1;
            MenuScene.PadIndexs[0] = playerManager.PlayerInfo[0].Index;

            //状態制御を初期化
            statemanager = new StateComponent<GameOverState>(Game);
            Components.Add(statemanager);
            // Each registered function moves to the next state itself; TCompare tells only equal
            // states from unequal ones.
            statemanager.CompareFunc = TCompare;
            statemanager.AddStateFunction(GameOverState.Init, UpdateInit);
            statemanager.AddStateFunction(GameOverState.Effect, UpdateEffect);
            statemanager.AddStateFunction(GameOverState.Menu, UpdateMenu);
            statemanager.ChangeState(GameOverState.Init, 0);
            audioManager.Play("Common", "bgm_01");
        }

        protected override void Dispose()
        {
            if (uimanager != null)
            {
                uimanager.Dispose();
                uimanager = null;
            }

            if (fade != null)
            {
                fade.Dispose();
                fade = null;
            }

            if (SpriteManager != null)
            {
                SpriteManager.Dispose();
                SpriteManager = null;
            }

            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        #region Update & Draw
        /// <summary>
        /// Empty: the scene works through the state functions and components set up in Initialize.
        /// </summary>
        protected override void Update(GameTime gametime)
        {
        }

        protected override void Draw(GameTime gametime)
        {
        }

        #endregion

        #region 内部処理
        private int TCompare(GameOverState x, GameOverState y)
        {
            if (x == y) { return 0; }
            return 1;
        }

        private void UpdateInit(GameTime gameTime)
        {
            // The count check adds the background layer at most once, even if Init runs again; the
            // layer shows the first node of the loaded sprite data.
            if (SpriteManager.Layers.Count == 0)
            {
                Layer SpriteLayer01 = new Layer();
                SpriteManager.AddLayer(SpriteLayer01);
                SpriteLayer01.Sprite = SpriteEffectData.NodeList[0];   
            }
            
            statemanager.ChangeState(GameOverState.Effect, 3000);
        }

        private void UpdateEffect(GameTime gameTime)
        {
            // Queues the menu and leaves Effect at once, so the task is added a single time.
            uimanager.AddTask(MenuScene);
            statemanager.ChangeState(GameOverState.Menu, 0);
        }

        private void UpdateMenu(GameTime gameTime)
        {
            // After a press sets FadeOut, IsFade stays true while the level rises and turns false
            // once the level reaches the fade time.
            if (fade.IsFade == false)
            {
                if (nextscene != null)
                {
                    SceneManager.ChangeScene(nextscene);
                }
            }
        }

        private void Retry_PushEvent(object sender, ref UIPushEventArg arg)
        {
            // Only Press events act. The new scene is only constructed here; it becomes active in
            // UpdateMenu after the fade-out.
            if (arg.Type == PadPressType.Press)
            {
                fade.FadeType = FadeType.FadeOut;
                nextscene = new PlayGameScene(SceneManager);
            }
        }
        private void NEW_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == PadPressType.Press)
            {
                fade.FadeType = FadeType.FadeOut;
                nextscene = new StageSelect.StageSelectScene(SceneManager,true);
            }
        }

        private void QUIT_PushEvent(object sender, ref UIPushEventArg arg)
        {
            if (arg.Type == PadPressType.Press)
            {
                fade.FadeType = FadeType.FadeOut;
                // Clears the active stage. In trial mode Quit returns to the title; otherwise it
                // goes to the ranking scene.
                this.GameInfo.ActiveStage = null;
                if (Guide.IsTrialMode == true)
                {
                    nextscene = new Title.TitleScene(SceneManager);
                }
                else
                {
                    nextscene = new Abi_2.Ranking.RankingScene(SceneManager, true);
                }
            }
        }
        #endregion
    }
}
