/*
 * Runs the two-player network lobby screen. LoadContent fetches the game services, builds the
 * lobby UI and snapshots the unlocked stages. Update then drives a three-step state machine whose
 * per-role work comes from the virtual StartNetworkProc, UpdateNetworkProc and EndNetworkProc of a
 * subclass. Each frame, CommonUpdate gates that work on the guide overlay, the exit flags,
 * CheckError and the back button, then drains incoming packets through RecvPacket, which
 * dispatches stage-list and avatar messages. UpdateSessionAllGamers recomputes host, guest and
 * readiness from the session, and its flags decide, through CheckLobbyReadyEnable and
 * CheckCursorFocus, whether the connect button is live and focused. IsError, IsReadyAll and
 * IsReturn report the outcome, and once any is set Update does no further work.
 */
namespace Abi_2.Lobby
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Hound;
    using Hound.Audio;
    using Hound.Graphics;
    using Hound.Text;
    using Hound.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Abi_2.PlayGame;
    using Abi_2.Player;

    /// <summary>
    /// ロビー画面のベースとなるクラス
    /// サブクラスごとにUpdateNetworkProcをオーバーライドして必要な通信処理を行います
    /// </summary>
    public class LobbyTask : DrawableGameComponent
    {
        /// <summary>
        /// Values of step. Update changes step only through next, and any other value makes Update
        /// throw.
        /// </summary>
        protected const int TASKPROC_START                 = 0;
        protected const int TASKPROC_UPDATE                = 1;
        protected const int TASKPROC_END                   = 2;

        protected const int MAXLIST                        = 4;
        /// <summary>
        /// A session counts as complete only with exactly this many gamers; the ready and mic slot
        /// lists hold one entry for the host and one for the guest.
        /// </summary>
        protected const int MAXGAMERS                      = 2;

        protected Game game;
        protected GameTime gameTime;
        protected UIManager uiManager;
        protected GameInfoService gameInfoService;
        protected GraphicsDevice graphicsDevice;
        protected AudioManager audioManager;
        protected NetworkManager networkManager;
        protected ContentManager contentManager;
        protected SpriteBatch spriteBatch;

        // 通信処理用のスレッド
        protected Thread networkThread;

        // TaskProcのステップ数
        protected int step;
        /// <summary>
        /// Reset to 0 whenever Update applies a new step, so a subclass can use it as a per-step
        /// counter.
        /// </summary>
        protected int cnt;
        /// <summary>
        /// Pending step to switch to at the start of the next Update; -1 means stay on the current
        /// step. A step set here therefore never runs in the same frame that requested it.
        /// </summary>
        protected int next;

        // ロビー画面から移行可能かどうか
        protected bool isLobbyReadyEnable;

        /// <summary>
        /// Rebuilt by UpdateSessionAllGamers on each call: servergamer holds the host or null, and
        /// clientgamer holds every non-host gamer in session order, of which only clientgamer[0] is
        /// displayed.
        /// </summary>
        protected NetworkGamer servergamer;
        protected List<NetworkGamer> clientgamer = new List<NetworkGamer>();

        protected SpriteFontEx sprFont;
        protected LocalizedTextDictionary textList;
        protected UIData uiData;

        protected UISceneAdapter backScene;
        protected UISceneAdapter lobbyScene;
        /// <summary>
        /// Filled in LoadContent in the order Txt1 to Txt4; SetAllGamersTagName writes the host tag
        /// into index 0 and the guest tag into index 2, and blanks 1 and 3. Index 0 of the ready
        /// and mic lists is the host, index 1 the guest.
        /// </summary>
        protected List<UITextNodeAdapter> uiTxtList = new List<UITextNodeAdapter>(4);
        protected List<UINodeAdapter> uiNodeReadyList = new List<UINodeAdapter>(2);
        protected List<UINodeAdapter> uiNodeMicList = new List<UINodeAdapter>(2);

        // 通信エラー
        protected bool isSubError;

        // 通信エラーが発生したら
        public bool IsError { get; protected set; }

        // 全員揃ったかどうか
        public bool IsReadyAll { get; protected set; }

        // 1個前のコネクトの押下
        protected bool isOldConnectEnable;

        // UIのボタンなど
        protected UIButtonNodeAdapter uiBtnBack;
        protected UIButtonNodeAdapter uiBtnStatus;
        protected UIButtonNodeAdapter uiBtnConnect;
        protected UICursorNodeAdapter uiCursor;

        // ホストから開いてるステージ情報を受信しているかどうか
        protected bool isRecvOpenStage;
        // アバター情報を受信できたかどうか
        protected bool isRecvAvatarData;
        // アバター情報を送信できたかどうか
        protected bool isSendAvatarData;
        // ロビー画面から外にいくかどうか
        public bool IsReturn { get; protected set; }


        /// <summary>
        /// Shared by every send and receive. A message is one type byte followed by its payload,
        /// and RecvPacket reads until the position reaches the length, so several messages can
        /// share one packet.
        /// </summary>
        protected PacketWriter writer = new PacketWriter();
        protected PacketReader reader = new PacketReader();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game"></param>
        /// <param name="uimanager"></param>
        public LobbyTask(Game game, UIManager uimanager)
            : base(game)
        {
            // Only stores references and resets flags; services and UI nodes are resolved in
            // LoadContent, so members that touch them cannot run before it.
            this.game = game;
            uiManager = uimanager;

            networkThread = null;

            step = 0;
            cnt  = 0;
            next = (-1);

            isLobbyReadyEnable = false;
            isSubError         = false;
            IsReadyAll         = false;
            IsError            = false;
            IsReturn           = false;

            servergamer = null;
            clientgamer.Clear();
        }

        /// <summary>
        /// 初回ロード時処理
        /// </summary>
        protected override void LoadContent()
        {
            if (game == null)
            {
                throw new Exception("ゲームクラスが取得できませんでした。");
            }

            if (uiManager == null)
            {
                throw new Exception("ユーザーインターフェースが取得できませんでした。");
            }

            gameInfoService = game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            if (gameInfoService == null)
            {
                throw new Exception("ゲームの進行管理が取得できませんでした。");
            }

            graphicsDevice = game.GraphicsDevice;
            if (graphicsDevice == null)
            {
                throw new Exception("グラフィックデバイスが取得できませんでした。");
            }

            audioManager = game.Services.GetService(typeof(AudioManager)) as AudioManager;
            if (audioManager == null)
            {
                throw new Exception("オーディオマネージャが取得できませんでした。");
            }

            networkManager = game.Services.GetService(typeof(NetworkManager)) as NetworkManager;
            if (networkManager == null)
            {
                throw new Exception("ネットワークマネージャが取得できませんでした。");
            }

            networkManager.Reset();

            if (writer == null)
            {
                throw new Exception("writer null");
            }

            if (reader == null)
            {
                throw new Exception("reader null");
            }

            // サウンドの再生
            audioManager.Play("Common", "bgm_02");

            // A private content manager, so UnloadContent can release everything this lobby loaded
            // without unloading game.Content.
            contentManager = new ContentManager(game.Services, game.Content.RootDirectory);
            spriteBatch    = new SpriteBatch(graphicsDevice);

            sprFont  = contentManager.Load<SpriteFontEx>("msuigothic");
            textList = contentManager.Load<LocalizedTextDictionary>("Text/Textlist");

            // UIの読み込み
            uiData           = contentManager.Load<UIData>("UI/TitleMenu");
            uiData.TextList   = textList;
            uiData.Font       = sprFont;

            // 後ろにちらっと表示する画面
            backScene = new UISceneAdapter((NodeData)uiData.Scenes["TitleBG"]);
            uiManager.AddTask(backScene);

            // 今回のメイン画面
            lobbyScene = new UISceneAdapter((NodeData)uiData.Scenes["Lobby"]);
            uiManager.AddTask(lobbyScene);

            // UIをscene内から探して各台に登録する
            uiTxtList.Add((UITextNodeAdapter)lobbyScene.Adapters["Txt1"]);
            uiTxtList.Add((UITextNodeAdapter)lobbyScene.Adapters["Txt2"]);
            uiTxtList.Add((UITextNodeAdapter)lobbyScene.Adapters["Txt3"]);
            uiTxtList.Add((UITextNodeAdapter)lobbyScene.Adapters["Txt4"]);
                            
            uiNodeReadyList.Add(lobbyScene.Adapters["Ready1"]);
            uiNodeReadyList.Add(lobbyScene.Adapters["Ready2"]);

            uiNodeMicList.Add(lobbyScene.Adapters["Mic1"]);
            uiNodeMicList.Add(lobbyScene.Adapters["Mic2"]);

            uiBtnBack     = (UIButtonNodeAdapter)lobbyScene.Adapters["Back"];
            uiBtnStatus   = (UIButtonNodeAdapter)lobbyScene.Adapters["Status"];
            uiBtnConnect  = (UIButtonNodeAdapter)lobbyScene.Adapters["Connect"];
            uiCursor      = (UICursorNodeAdapter)lobbyScene.Adapters["MenuCursor"];
            // Each of these four handlers only plays a sound effect.
            lobbyScene.ChangeFocusEvent += Scene_ChangeFocusEvent;
            lobbyScene.TransFromCallBack += Scene_TransFromCallBack;
            lobbyScene.TransToCallBack += Scene_TransToCallBack;
            uiBtnConnect.PushEvent     += Button_PushEvent;
            uiBtnBack.PushEvent        += Button_PushEvent;

            // 一人プレイ
            lobbyScene.PlayerCount = 1;
            // Only the first player's pad drives the lobby UI; the same pad index is used for
            // error message boxes and invites.
            lobbyScene.PadIndexs[0] = Get1PPadIndex();

            // UIオブジェクトの初期化
            foreach (UITextNodeAdapter uiTxt in uiTxtList)
            {
                uiTxt.NodeData.Text = "";
                uiTxt.Enable        = false;
            }

            // マイクとはてマークは非表示で
            for (var i = 0; i < MAXGAMERS; ++i)
            {
                uiNodeReadyList[i].NodeData.Visible = false;
                uiNodeMicList[i].NodeData.Visible   = false;
            }

            // カーソルがボタンに激突しないはにしておく
            uiBtnConnect.Enable = false;
            // Starts equal to the button's disabled state, so CheckCursorFocus sees no false
            // Enable transition on the first frame.
            isOldConnectEnable  = false;

            // セーブデータをとってくる保存情報
            StorageManager storageManager = game.Services.GetService(typeof(StorageManager)) as StorageManager;
            // The save data fetched below supplies one open flag per index of NetworkOpenStage, so
            // saveData.OpenStage needs at least that many entries or the copy loop throws. A
            // client later overwrites these flags with the host's in RecvOpenStage.
            if (storageManager == null)
            {
                throw new Exception("ストレージマネージャが取得できませんでした。");
            }

            // セーブデータをとってくる
            SaveData saveData = storageManager.GetSaveData();

            // マルチプレイ対戦中にステージを開放できないように、
            // 最初にオープンしているステージを保存しておく
            for (var i = 0; i < gameInfoService.NetworkOpenStage.Length; ++i)
            { 
                // 保存しておく
                gameInfoService.NetworkOpenStage[i] = saveData.OpenStage[i];
            }

            base.LoadContent();
        }

        /// <summary>
        /// 管理を終了するときに呼ばれる
        /// </summary>
        protected override void UnloadContent()
        {
            // サウンドを止める
            audioManager.AllStop();

            // UIのメモリを開ける
            if (uiData != null)
            {
                // Disposed in order so that contentManager, which loaded uiData and the fonts, is
                // unloaded last.
                uiData.Dispose();
                uiData = null;
            }

            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            if (contentManager != null)
            {
                contentManager.Unload();
                contentManager.Dispose();
                contentManager = null;
            }

            base.UnloadContent();
        }

        /// <summary>
        /// ネットワークを安全に切断します
        /// </summary>
        public void Disconnect()
        {
            // Join blocks until the worker thread returns; PrivateServer's worker sleeps two
            // seconds after starting the server, so this call can stall for that long.
            if (networkThread != null)
            {
                networkThread.Join();
                networkThread = null;
            }

            // A session that has reached PlayGame is kept open, so only a lobby left before the
            // game starts is disconnected.
            if (networkManager.State != NetworkStateType.PlayGame)
            {
                // ここで切ってるとタイトルに戻ったときにまた最初から再接続になる
                networkManager.Disconnect();
            }
        }

        /// <summary>
        /// 毎フレームの状態更新処理
        /// </summary>
        /// <param name="gametime"></param>
        /// <returns></returns>
        private bool CommonUpdate(GameTime gametime)
        {
            // Stored every frame, even when the rest of the update is skipped.
            gameTime = gametime;

            // ガイド表示中は止めておく
            if (Guide.IsVisible)
            {
                // While the system guide overlay is open nothing else runs, including packet
                // reading, so no packets are read until it closes.
                return false;
            }

            // 終了要求か、エラーが出てたらそのまま帰る
            if (IsError || IsReadyAll || IsReturn)
            {
                // Once any of these flags is set, every later frame stops here; nothing in this
                // class clears them again.
                return false;
            }

            // CheckError runs before the back button test, so an error wins over a return request
            // in the same frame.
            if (CheckError())
            {
                return false;
            }

            if (uiBtnBack.IsPush)
            {
                IsReturn = true;
                return false;
            }

            // Packets are read only after all checks pass, so data that arrives after an error or
            // exit is not processed here.
            RecvPacket();
            return true;
        }

        /// <summary>
        /// 毎フレームのタスクプロセス
        /// </summary>
        /// <param name="gametime"></param>
        public override void Update(GameTime gametime)
        {
            if (!CommonUpdate(gametime))
            {
                return;
            }

            // 次の処理ステップに進む
            if (next != -1)
            {
                // A step change requested in an earlier frame takes effect here, before any step
                // code runs.
                step = next;
                cnt  = 0;
                next = (-1);
            }

            switch (step)
            {
                case TASKPROC_START:
                    // Repeats every frame until the subclass reports completion; a completion
                    // while ConnectType is still Invalid is treated as fatal.
                    if (StartNetworkProc())
                    {
                        if (networkManager.ConnectType == ConnectType.Invalid)
                        {
                            throw new Exception("通信が確立していません");
                        }
                        next = TASKPROC_UPDATE;
                    }
                    break;

                case TASKPROC_UPDATE:
                    // Keeps calling the subclass each frame until it returns true.
                    if (UpdateNetworkProc())
                    {
                        next = TASKPROC_END;
                    }
                    break;

                case TASKPROC_END:
                    // Runs every frame once reached; the return value is ignored and this class
                    // never leaves this step.
                    EndNetworkProc();
                    break;

                default:
                    throw new Exception("不正な状態です");
            }

            // カーソルのフォーカスを移動
            CheckCursorFocus();
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gametime"></param>
        public override void Draw(GameTime gametime)
        {
            base.Draw(gametime);
        }

        /// <summary>
        /// ネットワーク開始プロセス
        /// </summary>
        /// <returns></returns>
        protected virtual bool StartNetworkProc()
        {
            // These base versions return false, so without an override Update stays in
            // TASKPROC_START forever.
            return false;
        }

        /// <summary>
        /// ネットワーク更新プロセス
        /// </summary>
        /// <returns></returns>
        protected virtual bool UpdateNetworkProc()
        {
            return false;
        }

        /// <summary>
        /// ネットワーク終了プロセス
        /// </summary>
        /// <returns></returns>
        protected virtual bool EndNetworkProc()
        {
            return false;
        }

        /// <summary>
        /// 1Pのパッドインデックスの取得
        /// </summary>
        /// <returns></returns>
        protected PlayerIndex Get1PPadIndex()
        {
            // Relies on the PlayerManager service and on PlayerInfo[0] being the first player;
            // neither is null-checked here.
            PlayerManager playerManager = game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            PlayerInfo playerInfo       = playerManager.PlayerInfo[0];

            return playerInfo.Index;
        }

        /// <summary>
        /// 1Pのパッドの状態取得
        /// </summary>
        /// <returns></returns>
        protected GamePadState Get1PPadState()
        {
            return GamePad.GetState(Get1PPadIndex());
        }

        /// <summary>
        /// 1Pのゲームユーザの情報を取得
        /// </summary>
        /// <returns></returns>
        protected SignedInGamer Get1PGamerTag()
        {
            // Unlike Get1PPadIndex, this asks for PlayerIndex.One directly rather than the first
            // player's recorded pad index.
            PlayerManager playerManager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;

            return playerManager.GetGamerTag(PlayerIndex.One);
        }

        /// <summary>
        /// ゲーマータグの文字を切る
        /// </summary>
        /// <param name="tagname">ゲーマータグの文字</param>
        /// <returns></returns>
        protected string GetGamerTagString(string tagname)
        {
            // Example: a 20-character tag returns its first 15 characters, while tags of 15
            // characters or fewer come back whole.
            if (tagname.Length < 15)
            {
                return tagname;
            }

            // 15文字にする
            return tagname.Substring(0, 15);
        }

        /// <summary>
        /// 通信に参加しているメンバー情報の更新
        /// </summary>
        protected void UpdateSessionAllGamers()
        {
            // Both flags start true and are cleared by any failing condition below. For example, a
            // host alone in the session has a count of 1, which fails the two-gamer test and
            // clears both.
            servergamer = null;
            clientgamer.Clear();

            isLobbyReadyEnable = true;
            IsReadyAll = true;
            foreach (NetworkGamer gamer in networkManager.AllGamer)
            {
                if (gamer.IsHost)
                {
                    servergamer = gamer;
                }
                else
                {
                    clientgamer.Add(gamer);
                }

                // 全員がレディなのか
                if (!gamer.IsReady)
                {
                    IsReadyAll = false;
                }
            }

            // 二人じゃないと非レディ状態
            if (networkManager.AllGamer.Count != MAXGAMERS)
            {
                // With any count other than two the handshake starts over: avatar and stage flags
                // are cleared so a new guest gets a fresh exchange, and ResetReady is called on
                // the network manager.
                IsReadyAll = false;
                isLobbyReadyEnable = false;
                isSendAvatarData = false;
                isRecvAvatarData = false;

                // ステージ情報を受信しているフラグをOFF
                isRecvOpenStage = false;

                // レディフラグリセット
                networkManager.ResetReady();
            }

            // クライアントの場合はホストの情報を受信してないと前にいけない
            if (isRecvOpenStage == false && networkManager.ConnectType == ConnectType.Client || isRecvAvatarData == false)
            {
                // && binds tighter than ||, so either side is blocked until the peer's avatar
                // arrives, and a client is also blocked until the host's stage list arrives.
                isLobbyReadyEnable = false;
            }

            // Called on every refresh, so the connect button's state tracks these flags frame by
            // frame.
            CheckLobbyReadyEnable();
        }

        /// <summary>
        /// ゲーマータグのテキスト変更
        /// </summary>
        protected void SetAllGamersTagName()
        {
            // Slots 1 and 3 are always blanked and disabled; only 0 and 2 receive gamer tags
            // below.
            uiTxtList[1].NodeData.Text = "";
            uiTxtList[3].NodeData.Text = "";

            uiTxtList[1].Enable = false;
            uiTxtList[3].Enable = false;

            // サーバー側
            NetworkGamer server = servergamer;
            if (server != null)
            {
                // ゲーマータグの表示
                uiTxtList[0].NodeData.Text = GetGamerTagString(server.Gamertag);

                // レディかどうかを表示
                uiNodeReadyList[0].NodeData.Visible = server.IsReady;

                // ボイスチャットがonかどうかを表示
                uiNodeMicList[0].NodeData.Visible   = server.HasVoice;
            }
            else
            {
                uiTxtList[0].NodeData.Text = "";
                uiNodeReadyList[0].NodeData.Visible = false;
                uiNodeMicList[0].NodeData.Visible = false;
            }

            // The name slots stay disabled whether or not they show a tag.
            uiTxtList[0].Enable = false;

            // クライアント側
            NetworkGamer client = (clientgamer.Count > 0) ? clientgamer[0] : null;
            // Only the first non-host gamer is shown; the guest's tag, ready mark and mic mark
            // fall back to hidden when there is none.
            if (client != null)
            {
                // ゲーマータグの表示
                uiTxtList[2].NodeData.Text = GetGamerTagString(client.Gamertag);

                // レディかどうかを表示
                uiNodeReadyList[1].NodeData.Visible = client.IsReady;

                // ボイスチャットがonかどうかを表示
                uiNodeMicList[1].NodeData.Visible   = client.HasVoice;
            }
            else
            {
                uiTxtList[2].NodeData.Text = "";
                uiNodeReadyList[1].NodeData.Visible = false;
                uiNodeMicList[1].NodeData.Visible = false;
            }

            uiTxtList[2].Enable = false;
        }

        /// <summary>
        /// 通信状態表示文字の変更
        /// </summary>
        /// <param name="txtlist"></param>
        protected void SetNetworkStateText(string txtlist)
        {
            SkinNode skinNode = (SkinNode)uiBtnStatus.NodeData;
            // A null key, or a lobby already able to proceed, hides the status button instead of
            // changing its text.
            if (txtlist != null && isLobbyReadyEnable == false)
            {
                skinNode.Parts = txtlist;
                skinNode.Visible = true;
            }
            else
            {
                skinNode.Visible = false;
            }

            // UIのテキストだけ外部から変更したので反映しないといけない
            uiBtnStatus.ReflectNodeData();
        }

        /// <summary>
        /// ロビー画面から次の画面にいけるかどうかチェック
        /// </summary>
        protected virtual void CheckLobbyReadyEnable()
        {
            if (isLobbyReadyEnable)
            {
                // ボタンの押下をOKにして押したらレディ要求
                uiBtnConnect.Enable = true;

                // A press is acted on only while enabled. After SetReady the press type becomes
                // Disable so further presses are ignored, and the else branch restores Up when the
                // lobby drops back to not ready.
                if (uiBtnConnect.IsPush)
                {
                    networkManager.SetReady();

                    // 一応もう一回押せないように
                    ButtonNode node = (ButtonNode)uiBtnConnect.NodeData;
                    node.PressType = PadPressType.Disable;
                }
            }
            else
            {
                // ボタンの押下NGにしてレディ検証
                uiBtnConnect.Enable = false;
                ButtonNode node = (ButtonNode)uiBtnConnect.NodeData;
                node.PressType  = PadPressType.Up;
            }
        }

        /// <summary>
        /// カーソルフォーカスを合わせる場所の変更
        /// </summary>
        /// <returns></returns>
        protected virtual bool CheckCursorFocus()
        {
            // isOldConnectEnable holds last frame's Enable state, so each branch fires once per
            // transition and moves focus only when it is not already where it belongs. The result
            // is true when focus was moved.
            bool push = false; 

            // Disable -> Enableになったらフォーカス手動変更
            if (isOldConnectEnable == false && uiBtnConnect.Enable == true)
            {
                if (!uiBtnConnect.Equals(lobbyScene.Focus))
                {
                    lobbyScene.ChangeFocus("Connect", UINaviType.Auto);	
                    push = true;
                }
            }
            // Enable −> Disableになったらフォーカスを手動変更、アニメーションを手動切り替え
            else if (isOldConnectEnable == true && uiBtnConnect.Enable == false)
            {
                // 飛ばされたときだけ変更する
                if (uiBtnConnect.Equals(lobbyScene.Focus))
                {
                    // フォーカスし直しの前にアニメーション変更する必要がある
                    lobbyScene.ChangeFocus("Back", UINaviType.Auto);
                    uiBtnConnect.SetNamedFrame("Disable");
                    push = true;
                }
            }

            // 現在の状態を保存しておく
            isOldConnectEnable = uiBtnConnect.Enable;

            return push;
        }


        /// <summary>
        /// 通信エラーチェック
        /// </summary>
        /// <returns></returns>
        private bool CheckError()
        {
            // Checks run in priority order. A client in the Lobby state whose session is gone or
            // has no remote gamers has lost the host, and gets the same message as a network
            // error.
            NetworkSession session = networkManager.NetworkSession;
            if (networkManager.State == NetworkStateType.Lobby)
            {
                if (networkManager.ConnectType == ConnectType.Client)
                {
                    // 通信は戻ったけどローカル動作に戻しているけどここにきてる
                    if (session == null || session.RemoteGamers.Count == 0)
                    {
                        // Every branch shows an error box and sets IsError, after which
                        // CommonUpdate stops all further work.
                        ShowErrorMessageBox("error3", "error11", "error12");

                        IsError = true;

                        return true;
                    }
                }
            }

            // RecvAvatarData sets isSubError on a bad length, so a malformed packet ends the lobby
            // the same way as a network error.
            if (networkManager.State == NetworkStateType.Error || isSubError)
            {
                // サーバーが切断しました
                ShowErrorMessageBox("error3", "error11", "error12");

                IsError = true;

                return true;
            }

            if (networkManager.State == NetworkStateType.GamerTagError)
            {
                // 自分と同じゲーマータグの人がいたので切断しました
                ShowErrorMessageBox("error3", "error11", "error13");

                IsError = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// メッセージボックスを開く
        /// </summary>
        /// <param name="LocIdxYes"></param>
        /// <param name="LocIdxTitle"></param>
        /// <param name="LocIdxInfo"></param>
        private void ShowErrorMessageBox(string LocIdxYes, string LocIdxTitle, string LocIdxInfo)
        {
            // Keys are looked up in the localized text table; the box offers a single button,
            // index 0, which is also the default.
            string yes   = textList[LocIdxYes];
            string title = textList[LocIdxTitle];
            string info  = textList[LocIdxInfo];

            string[] select = new string[]
            {
                yes
            };

            // BeginShowMessageBox returns at once; while the box is open, Guide.IsVisible makes
            // CommonUpdate return early.
            Guide.BeginShowMessageBox(Get1PPadIndex(), title, info, select, 0, MessageBoxIcon.Error, CallbackErrorMessageBox, null);
        }

        /// <summary>
        /// メッセージボックスを閉じる
        /// </summary>
        /// <param name="result"></param>
        private void CallbackErrorMessageBox(IAsyncResult result)
        {
            // Only completes the asynchronous call; the chosen button is not read because there is
            // only one.
            Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// パケット送信
        /// </summary>
        private void SendPacket()
        {
            // Nothing is sent with no local gamers or an empty writer; otherwise the writer's
            // contents go to every local gamer with reliable delivery.
            if (networkManager.LocalGamers == null || writer.Length <= 0)
            {
                return;
            }

            foreach (LocalNetworkGamer gamer in networkManager.LocalGamers)
            {
                gamer.SendData(writer, SendDataOptions.Reliable);
            }
        }

        /// <summary>
        /// パケット受信
        /// </summary>
        private void RecvPacket()
        {
            if (networkManager.LocalGamers == null)
            {
                return;
            }

            foreach (LocalNetworkGamer gamer in networkManager.LocalGamers)
            {
                // 受け取れるデータがあるか
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender; // 送信元
                    // Each ReceiveData replaces the reader's contents with one packet, which the
                    // inner loop splits into messages.
                    gamer.ReceiveData(reader, out sender);

                    // 自分で送ったものは受信しない
                    if (sender.IsLocal)
                    {
                        // The skipped packet is left unread; the next ReceiveData replaces it.
                        continue;
                    }

                    while (reader.Length > reader.Position)
                    {
                        // An unknown type byte throws, which also abandons the rest of this
                        // packet.
                        GamePacketType packetType = (GamePacketType)reader.ReadByte();

                        switch (packetType)
                        {
                            // ステージ情報の解放してる奴を要求
                            case GamePacketType.RequestOpenStage:
                                // The reply is written and sent immediately, from inside the
                                // receive loop.
                                SendOpenStage();
                                break;

                            // ステージ情報の解放してる奴を受信
                            case GamePacketType.SendOpenStage:
                                RecvOpenStage();
                                break;

                            // 自分のアバター情報を受信
                            case GamePacketType.AvatarData:
                                RecvAvatarData();
                                break;

                            // だめー
                            default:
                                throw new Exception("[Lobby] illegal GamePacketType");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ステージ情報送信
        /// </summary>
        protected virtual void SendOpenStage()
        {
            // Layout is the type byte, then one boolean per stage in index order. RecvOpenStage
            // reads the same count, so both sides need a NetworkOpenStage of equal length.
            writer.Write((byte)GamePacketType.SendOpenStage);

            for (int i = 0; i < gameInfoService.NetworkOpenStage.Length; ++i)
            {
                writer.Write(gameInfoService.NetworkOpenStage[i]);
            }

            SendPacket();
        }

        /// <summary>
        /// ステージ情報受信
        /// </summary>
        protected virtual void RecvOpenStage()
        {
            for (int i = 0; i < gameInfoService.NetworkOpenStage.Length; ++i)
            {
                // Overwrites the snapshot taken from this machine's save data with the host's
                // flags.
                gameInfoService.NetworkOpenStage[i] = reader.ReadBoolean();
            }

            // ステージ情報を受信しました
            isRecvOpenStage = true;
        }

        /// <summary>
        /// ステージ情報送信要求
        /// </summary>
        protected virtual void RequestOpenStage()
        {
            // The request carries only the type byte; the peer answers with SendOpenStage.
            writer.Write((byte)GamePacketType.RequestOpenStage);

            SendPacket();
        }

        /// <summary>
        /// アバター情報受信
        /// </summary>
        protected virtual void RecvAvatarData()
        {
            AvatarDescription avatarDescription = null;
            // Matches SendAvatarData's layout: a 32-bit byte count followed by that many bytes.
            int length = reader.ReadInt32();

            // 受信データの残りを超える長さは通信エラーとして扱う
            if (length < 0 || length > reader.Length - reader.Position)
            {
                // Example: a length of 500 with 300 bytes left is rejected. Moving to the end
                // stops RecvPacket's loop for this packet, and isSubError makes CheckError report
                // it on the next frame.
                reader.Position = reader.Length;
                isSubError = true;
                return;
            }

            avatarDescription = new AvatarDescription(reader.ReadBytes(length));

            gameInfoService.NetworkAvatarDescription = avatarDescription;

            isRecvAvatarData = true;
        }

        /// <summary>
        /// アバター情報送信
        /// </summary>
        protected virtual void SendAvatarData()
        {
            // Uses the gamer signed in on PlayerIndex.One; its Description bytes are written after
            // their length.
            AvatarDescription avatar = Get1PGamerTag().Avatar;

            writer.Write((byte)GamePacketType.AvatarData);

            writer.Write(avatar.Description.Length);
            writer.Write(avatar.Description);

            SendPacket();

            // Set as soon as the data is handed to SendPacket; PrivateServer checks it so the
            // avatar is sent only once.
            isSendAvatarData = true;
        }


        private void Button_PushEvent(object sender, ref UIPushEventArg arg)
        {
            // Shared by the Back and Connect buttons; the confirm sound plays only for the Up
            // press type.
            if (arg.Type == PadPressType.Up)
            {
                audioManager.PlaySE("Common", "SE_00_Decide_re");
            }
        }

        private void Scene_ChangeFocusEvent(object sender, ref UIPushEventArg arg)
        {
            audioManager.PlaySE("Common", "SE_02_Cursor");
        }

        private void Scene_TransFromCallBack(object sender, ref UIPushEventArg arg)
        {
            audioManager.PlaySE("Common", "SE_03_Open_re");
        }

        private void Scene_TransToCallBack(object sender, ref UIPushEventArg arg)
        {
            audioManager.PlaySE("Common", "SE_04_Close_re");
        }
    }
}
