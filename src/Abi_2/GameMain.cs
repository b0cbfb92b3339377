/*
 * Hosts the game: it registers the audio, media, thread-pool, player, storage, scene, fade, UI,
 * network and debug components, starts on the title scene, and reacts to accepted invites and
 * sign-outs. Each frame, Update first moves to the lobby if an invite is pending, then
 * CheckSaveData decides whether to start loading the first player's data. Saves and loads run on a
 * separate Thread. The IsSaveorLoad flag allows only one of them at a time, and IsLoad stops the
 * same data from being loaded again. When a worker finishes, it clears its flag and sets the
 * shared fade component to fade in.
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
using Microsoft.Xna.Framework.Net;

using Hound.Input;
using Hound.Text;
using Hound.Debug;
using Hound.Scene;
using Hound.UI;

using Microsoft.Xna.Framework.Audio;


using Abi_2.Utility;
using Abi_2.Player;

using Abi_2_Library.Utility;

using Hound.Debug;

using Abi_2.PlayGame;


using Abi_2_Library.Media;
using System.Threading;


namespace Abi_2
{
    public class GameMain : Game
    {
        /// <summary>
        /// These match the preferred back buffer size of 1280 by 720 set in the constructor.
        /// </summary>
        public const float ScreenWidth = 1280;
        public const float ScreenHeight = 720;

        GraphicsDeviceManager graphics;

        Hound.Scene.SceneManager scenemanager;
        MediaPlayer mediaplayer;
        Hound.Utility.ThreadPool Threadpool;
        GameInfoService GameInfo;
        PlayerManager playermanager;
        StorageManager storagemanager;
        NetworkManager networkmanager;

        /// <summary>
        /// Set by the invite handler and cleared in Update once the lobby scene has been requested.
        /// </summary>
        bool isInvite;

        LoadingScene loadscene;

        UIManager uimanager;
        UIData uidata;
        LocalizedTextDictionary TextList;
        UISceneAdapter LoadScreen;
        UISceneAdapter SaveScreen;

        FadeComponent fade;

        /// <summary>
        /// True from the moment a save or load thread is started until that thread finishes. While
        /// true, SaveData, LoadData and CheckSaveData do nothing.
        /// </summary>
        bool IsSaveorLoad;

        /// <summary>
        /// Set after a load completes. It is cleared when player slot 0 is empty or when that gamer
        /// signs out, which lets CheckSaveData load again.
        /// </summary>
        bool IsLoad;

        Thread SaveLoadThread;


        /// <summary>
        /// ゲームのメイン クラスのコンストラクタ
        /// </summary>
        public GameMain()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.SynchronizeWithVerticalRetrace = true;

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            
            // Guide and SignedInGamer, used below, need the gamer services component to be
            // running.
            Components.Add(new GamerServicesComponent(this));
        }

        //アンチェリ有効
        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;
        }

        /// <summary>
        /// ゲームで使用するコンポーネントのセットアップを行います。
        /// </summary>
        protected override void Initialize()
        {
            // The "Common" bank set is added before the manager is registered. It is also added as
            // a service so other code can fetch it by type.
            Hound.Audio.AudioManager audioManager = new Hound.Audio.AudioManager(this, "Content/Audio/musics.xgs");

            audioManager.AddBankSet("Common");
            
            Components.Add(audioManager);

            Services.AddService(typeof(Hound.Audio.AudioManager), audioManager);

            mediaplayer = new MediaPlayer(this,audioManager);

            Components.Add(mediaplayer);
            Services.AddService(typeof(MediaPlayer), mediaplayer);

            // The pool is only added to Components and is not passed through AddComponent, so its
            // UpdateOrder stays at the default. UnloadContent removes and disposes it.
            Threadpool = new Hound.Utility.ThreadPool(this, 3);

            Components.Add(Threadpool);

            GameInfo = new GameInfoService(this);
            AddComponent(GameInfo, UpdateOrder.Game, DrawOrder.Game);

            playermanager = new PlayerManager(this);
            AddComponent(playermanager, UpdateOrder.Game, DrawOrder.Game);

            storagemanager = new StorageManager(this);
            AddComponent(storagemanager, UpdateOrder.Game, DrawOrder.Game);

            scenemanager = new SceneManager(this);
            AddComponent(scenemanager, UpdateOrder.Game, DrawOrder.Game);

            uimanager = new UIManager(this);

            fade = new FadeComponent(this);
            Components.Add(fade);

            Components.Add(uimanager);

            networkmanager = new NetworkManager(this);

            Components.Add(networkmanager);

            AddComponent(new DebugManager(this), UpdateOrder.Debug, DrawOrder.Debug);
            AddComponent(new DebugCommandUI(this), UpdateOrder.DebugCommand, DrawOrder.DebugCommand);

            // The handler fills player slot 0 and raises isInvite. The scene change itself is
            // deferred to Update.
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(SessionInviteAcceptedEventHandler);

            // The title scene is the first scene requested, before base.Initialize initializes the
            // registered components.
            scenemanager.ChangeScene(new Title.TitleScene(scenemanager));

            base.Initialize();
        }

        /// <summary>
        /// The enum values are cast to int. Game is 0, Debug is 1 and DebugCommand is 2, and XNA
        /// runs lower orders first, so the debug components update and draw after the game
        /// components, and the command UI comes last.
        /// </summary>
        private void AddComponent(GameComponent component, UpdateOrder updateOrder, DrawOrder drawOrder)
        {
            component.UpdateOrder = (int)updateOrder;

            // Components that are not drawable only receive an UpdateOrder.
            DrawableGameComponent drawableComponent = component as DrawableGameComponent;
            if (drawableComponent != null)
                drawableComponent.DrawOrder = (int)drawOrder;

            Components.Add(component);
        }

        /// <summary>
        /// LoadContent はゲームで使用するすべてのアセットをロードします。
        /// </summary>
        protected override void LoadContent()
        {
            // The same localized dictionary is shared with GameInfo and with the save/load UI
            // data.
            TextList = Content.Load<LocalizedTextDictionary>("Text/Textlist");
            GameInfo.TextList = TextList;

            uidata = Content.Load<UIData>("UI/SaveLoadUI");
            uidata.TextList = TextList;


            LoadScreen = new UISceneAdapter(uidata.Scenes["Load"]);
            SaveScreen = new UISceneAdapter(uidata.Scenes["Save"]);
            
            // The fade starts fixed at level 0.
            fade.FadeType = FadeType.Fixed;
            fade.FadeLevel = 0.0f;

            SignedInGamer.SignedOut +=new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            // The scene manager uses this scene as its loading screen.
            loadscene = new LoadingScene(scenemanager);

            scenemanager.LoadingScreen = loadscene;
        }

        /// <summary>
        /// Threadpoolを解放する
        /// </summary>
        protected override void UnloadContent()
        {
            // The null check and the null assignment make a second unload do nothing instead of
            // disposing the pool twice.
            if (Threadpool != null)
            {
                if (Components.Contains(Threadpool))
                {
                    Components.Remove(Threadpool);
                }

                Threadpool.Dispose();

                Threadpool = null;
            }
        }

        /// <summary>
        /// ゲームの実行中、一定間隔で起動されます。ゲームの
        /// ロジック（物理現象の動作特性に関する処理）にアクセスできます。
        /// </summary>
        /// <param name="gameTime">ゲームの最後の呼び出し以後の経過時間</param>
        protected override void Update(GameTime gameTime)
        {
            // An accepted invite waits until no scene is loading. The flag is cleared first, so
            // each invite requests exactly one lobby scene.
            if (isInvite&&!scenemanager.IsLoadingScene)
            {
                isInvite = false;
                scenemanager.ChangeScene(new Lobby.LobbyScene(scenemanager,Lobby.LobbyType.PrivateClient));
            }

            // Runs before base.Update, so a load can start before the components update this
            // frame.
            CheckSaveData();

            base.Update(gameTime);
        }

        /// <summary>
        /// UpdateLoadandSave
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateLoadandSave(GameTime gameTime)
        {
            if (!Guide.IsVisible)
            {
                fade.FadeType = FadeType.Fixed;
                fade.FadeLevel = fade.FadeTime / 2f;
                uimanager.Update(gameTime);
                fade.Update(gameTime);
            }
        }

        /// <summary>
        /// 画面の表示に先立ち、呼び出されます。
        /// XNAが描画特性を管理するために使用します。
        /// </summary>
        /// <param name="gameTime">経過時間</param>
        protected override void Draw(GameTime gameTime)
        {
            // The screen is cleared to black before the components draw.
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }

        /// <summary>
        /// CheckSaveData
        /// </summary>
        private void CheckSaveData()
        {
            // Nothing is checked while a scene is loading, while a save or load runs, or in trial
            // mode.
            if (scenemanager.IsLoadingScene || IsSaveorLoad)
            {
                return;
            }
            
            if (Guide.IsTrialMode)
            {
                return;
            }
            
            // An empty slot 0 resets IsLoad, so a player who joins later will trigger a fresh
            // load.
            if (playermanager.PlayerInfo[0] == null)
            {
                IsLoad = false;
            }

            // For example, if the guide is closed, nothing is loaded yet, storagemanager.IsSave is
            // true, player 0 has a non-empty tag name and a storage device is set, then LoadData
            // starts the load thread. If any one of these fails, the check waits for a later
            // frame.
            if (!Guide.IsVisible &&
                !IsLoad &&
                storagemanager.IsSave &&
                playermanager.PlayerInfo[0] != null &&
                !string.IsNullOrEmpty(playermanager.PlayerInfo[0].TagName) &&
                storagemanager.StorageDevice != null)
            {
                LoadData();
            }

        }

        /// <summary>
        /// SaveData
        /// </summary>
        public void SaveData()
        {
            // Returns immediately. The save itself happens on a new thread, and the call is
            // ignored in trial mode or while another save or load is running.
            if (!Guide.IsTrialMode && !IsSaveorLoad)
            {
                IsSaveorLoad = true;
                SaveLoadThread = new Thread(SaveEvent);
                SaveLoadThread.Start();
            }
        }

        /// <summary>
        /// LoadData
        /// </summary>
        public void LoadData()
        {
            // Same guard as SaveData. CheckSaveData reaches this method once all of its conditions
            // hold.
            if (!Guide.IsTrialMode && !IsSaveorLoad)
            {
                IsSaveorLoad = true;
                SaveLoadThread = new Thread(LoadEvent);
                SaveLoadThread.Start();
            }
        }

        /// <summary>
        /// Runs on the worker thread. After the save, it releases the busy flag, starts a fade-in
        /// and drops the thread reference.
        /// </summary>
        private void SaveEvent()
        {
            storagemanager.SaveScore(storagemanager.SaveData);
            IsSaveorLoad = false;
            fade.FadeType = FadeType.FadeIn;
            SaveLoadThread = null;
        }

        /// <summary>
        /// IsLoad is set last, after the busy flag is released, and from then on it keeps
        /// CheckSaveData from loading again.
        /// </summary>
        private void LoadEvent()
        {
            storagemanager.LoadData();
            IsSaveorLoad = false;
            fade.FadeType = FadeType.FadeIn;
            SaveLoadThread = null;
            IsLoad = true;
        }

        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Reacts only when the gamer who signed out is player 0. Clearing the tag name also
            // blocks CheckSaveData until a tag is set again.
            if (playermanager.PlayerInfo[0] != null && playermanager.PlayerInfo[0].TagName == e.Gamer.Gamertag)
            {
                storagemanager.Reset();
                playermanager.PlayerInfo[0].TagName = null;
                IsLoad = false;
            }
        }

        private void SessionInviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {
            // Replaces slot 0 with the accepting gamer's index and tag. NeedGamerTag is set to
            // true.
            playermanager.PlayerInfo[0] = new PlayerInfo(e.Gamer.PlayerIndex);
            playermanager.PlayerInfo[0].TagName = e.Gamer.Gamertag;
            playermanager.PlayerInfo[0].NeedGamerTag = true;
            isInvite = true;
        }

        /// <summary>
        /// The declaration order gives these values their ints, which become component update
        /// orders through AddComponent.
        /// </summary>
        enum UpdateOrder
        {
            Game,
            Debug,    
            DebugCommand
        }

        /// <summary>
        /// Cast to int by AddComponent the same way, to set the draw order of drawable components.
        /// </summary>
        enum DrawOrder
        {
            Game,
            Debug,    
            DebugCommand
        }
    }
}
