/*
 * Runs an XNA NetworkSession for a two-player match. It registers itself as a game service and
 * takes PlayerManager from the services in Initialize. StartServer, ConnectInvite, FindServer and
 * StartClient each call Reset first, which disposes any current session, sets State to Initial and
 * replaces the packet writer. After a successful create or join, State becomes Lobby. Exceptions
 * raised inside their try blocks are stored in State and LastErrorMessage and are not rethrown.
 * While a session exists, Update sends whatever callers wrote into PacketWriter every
 * PacketSendInterval frames, keeps voice enabled toward remote gamers and pumps the session.
 * SetReady, StartGame and EndGame then move the session from lobby to play and on to cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;


using Abi_2.Player;
using Hound.Input;

namespace Abi_2.Player
{
    public class NetworkManager : GameComponent
    {
        #region Constant

        /// <summary>
        /// Total slot limit passed to NetworkSession.Create.
        /// </summary>
        private const int maxGamers = 2;        // 最大接続人数。
        /// <summary>
        /// Used by ConnectInvite; StartServer declares a local variable of the same name that hides
        /// this one.
        /// </summary>
        private const int maxLocalGamers = 1;   // 最大ローカルプレイ人数。

        #endregion

        #region Field

        private PlayerManager playermanager;                                // プレイヤーマネージャ。
        private PacketWriter packetwriter = new PacketWriter();             // パケット。
        /// <summary>
        /// Counts Update calls while a session exists; it is set back to 0 when a send fires and by
        /// Reset.
        /// </summary>
        private int framesSinceLastSend;                                    // 最後の送受信からのフレーム数。
        /// <summary>
        /// With 6, packets go out on every sixth Update; 0 or 1 sends on every Update because the
        /// check is &gt;=.
        /// </summary>
        private int packetsendinterval = 6;                                 // 送受信間隔。
        private NetworkSession networkSession;                              // セッション。
        private NetworkStateType state;                                     // ステート。

        #endregion

        #region Property

        /// <summary>
        /// Invalid without a session; otherwise Server or Client, taken from IsHost.
        /// </summary>
        public ConnectType ConnectType
        {	// 自分がサーバーかクライアントかのステータスを取得
            get
            {
                if ( networkSession == null )
                    return ConnectType.Invalid;

                return networkSession.IsHost ? ConnectType.Server : ConnectType.Client;
            }
        }

        public NetworkSession NetworkSession
        {	// ネットワークセッションを取得。
            get
            {
                return networkSession;
            }
        }

        /// <summary>
        /// Requires an open session: unlike the collection properties below, it does not check
        /// networkSession for null.
        /// </summary>
        public bool IsReady
        {	// 全プレイヤーが準備できたかどうかを取得。
            get
            {
                bool rc = false;
                if ( networkSession.IsEveryoneReady )
                    rc = true;

                return rc;
            }
        }

        /// <summary>
        /// This and the next two collections return null when no session exists, so callers must
        /// check for null.
        /// </summary>
        public GamerCollection<NetworkGamer> AllGamer
        {	// ステージに存在する全プレイヤーコレクションを取得。
            get
            {
                if ( networkSession != null )
                {
                    return networkSession.AllGamers;
                }
                return null;
            }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {	// ステージに存在するローカルプレイヤーコレクションを取得。
            get
            {
                if ( networkSession != null )
                {
                    return networkSession.LocalGamers;
                }
                return null;
            }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {	// ステージに存在するリモートプレイヤーコレクションを取得。
            get
            {
                if ( networkSession != null )
                {
                    return networkSession.RemoteGamers;
                }
                return null;
            }
        }

        /// <summary>
        /// Callers write outgoing data here, and Update sends it at the next interval. Reset
        /// replaces the instance, so a reference kept across Reset writes into a writer that is no
        /// longer sent.
        /// </summary>
        public PacketWriter PacketWriter
        {
            get
            {
                return packetwriter;
            }
        }

        public int PacketSendInterval
        {
            get
            {
                return packetsendinterval;
            }
            set
            {
                packetsendinterval = value;
            }
        }

        /// <summary>
        /// 現在の通信状態を取得
        /// </summary>
        public NetworkStateType State
        {
            get { return state; }
        }

        public string LastErrorMessage { get; private set; }

        #endregion

        #region Method

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="game"></param>
        public NetworkManager( Game game )
            : base(game)
        {
            // Other components obtain this instance through
            // Game.Services.GetService(typeof(NetworkManager)).
            game.Services.AddService( typeof(NetworkManager), this );
        }

        /// <summary>
        /// 初期処理。
        /// </summary>
        public override void Initialize()
        {
            // PlayerManager must be registered as a service before this component initializes;
            // otherwise this throws.
            playermanager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            if ( playermanager == null )
            {
                throw new InvalidOperationException("PlayerManagerが見つかりません");
            }
            base.Initialize();
        }

        protected override void Dispose( bool disposing )
        {
            // Disposing the component also disposes any open session through Reset.
            Reset();
            base.Dispose(disposing);
        }

        /// <summary>
        /// 更新処理。
        /// </summary>
        /// <param name="gametime"></param>
        public override void Update( GameTime gametime )
        {
            // Without a session nothing runs here, not even base.Update.
            if ( networkSession != null )
            {
                // ネットに対して送受信を行うタイミングかどうか調べる。
                bool send = false;
                framesSinceLastSend++;
                // With an interval of 6, the counter runs 1 to 6; the send fires at 6 and the
                // counter drops back to 0.
                if ( framesSinceLastSend >= packetsendinterval )
                {
                    send = true;
                    framesSinceLastSend = 0;
                }

                // ネットに対して送信を行うタイミングだったら、ローカルの全員がパケットを送信。
                if ( send )
                {
                    foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers )
                    {
                        // Length is checked for each gamer because SendData clears the writer, so
                        // with several local gamers only the first one would send the data.
                        if ( packetwriter != null && packetwriter.Length > 0 )
                        {
                            gamer.SendData( packetwriter, SendDataOptions.InOrder );
                        }
                    }
                }

                // ボイスデータの送受信を行う。
                foreach ( LocalNetworkGamer localGamer in networkSession.LocalGamers )
                {
                    foreach ( NetworkGamer gamer in networkSession.AllGamers )
                    {
                        if ( !gamer.IsLocal )
                        {
                            // Re-applied on every Update, so sending voice follows any change in
                            // the local gamer's HasVoice.
                            localGamer.EnableSendVoice( gamer, localGamer.HasVoice );
                        }
                    }
                }

                // ネットワークセッションを更新。
                networkSession.Update();

                base.Update(gametime);
            }
        }

        /// <summary>
        /// 部屋に入るためのサーバを開始。
        /// </summary>
        public void StartInviteServer()
        {
            StartServer( true );
        }

        /// <summary>
        /// ローカルプレイヤー専用のサーバを開始。
        /// </summary>
        public void StartServer()
        {
            StartServer( false);
        }

        /// <summary>
        /// Invite servers allow one local gamer; otherwise the hiding local passes 0 to Create.
        /// </summary>
        private void StartServer( bool Invite )
        {
            try
            {
                Reset();

                int maxLocalGamers = 0;
                if ( Invite )
                {//招待ならば、 ローカルプレイヤー１人の処理 
                    maxLocalGamers = 1;
                }

				// セッションを作成
                List<SignedInGamer> signedInGamers = new List<SignedInGamer>();
                // Only player one's signed-in gamer, taken from PlayerManager, enters the session.
                signedInGamers.Add(playermanager.GetGamerTag(PlayerIndex.One));

                networkSession = NetworkSession.Create(
                    NetworkSessionType.PlayerMatch,
                    signedInGamers,
                    maxGamers,
                    maxLocalGamers,
                    null);

                // ネットワークセッションのイベントハンドラを登録。
                networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>( GamerJoinedEventHandler );
                // Handlers are attached to each new session; Reset has already disposed the
                // previous one.
                networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);

                // Lobby is set only after Create and the handler registration succeed. If Create
                // throws, networkSession stays null from Reset.
                state = NetworkStateType.Lobby;
            }
            catch ( GamerPrivilegeException err )
            {//ゲーマータグエラー
                state = NetworkStateType.GamerTagError;
                LastErrorMessage=err.Message;
            }
            catch ( Exception err )
            {
                state = NetworkStateType.Error;
                LastErrorMessage=err.Message;
            }
        }

        public void ConnectInvite()
        {
            //招待を受けて接続
            try
            {
                Reset();

                //招待のセッションに参加
                networkSession = NetworkSession.JoinInvited(maxLocalGamers);

                // ネットワークセッションのイベントハンドラを登録。
                networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
                networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
                state = NetworkStateType.Lobby;
            }
            catch ( GamerPrivilegeException err )
            {//ゲーマータグエラー
                state = NetworkStateType.GamerTagError;
                LastErrorMessage = err.Message;
            }
            catch ( Exception err )
            {
                state = NetworkStateType.Error;
                LastErrorMessage = err.Message;
            }

        }

        /// <summary>
        /// Also drops any current session through Reset. On success State stays Initial; on failure
        /// it returns null with State set to Error or GamerTagError.
        /// </summary>
        public AvailableNetworkSessionCollection FindServer()
        {
            try
            {
                Reset();

                List<SignedInGamer> signedInGamers = new List<SignedInGamer>();
                signedInGamers.Add( playermanager.GetGamerTag(PlayerIndex.One) );

                AvailableNetworkSessionCollection available = NetworkSession.Find(
                    NetworkSessionType.PlayerMatch,
                    signedInGamers,
                    null );

                return available;

            }
            catch ( GamerPrivilegeException err )
            {//ゲーマータグエラー
                state = NetworkStateType.GamerTagError;
                LastErrorMessage = err.Message;
            }
            catch ( Exception err )
            {
                state = NetworkStateType.Error;
                LastErrorMessage = err.Message;
            }

            return null;
        }

        /// <summary>
        /// The null check sits outside the try, so ArgumentNullException reaches the caller. When
        /// the server has no open public slots, nothing is joined and State stays Initial.
        /// </summary>
        public void StartClient( AvailableNetworkSession server )
        {
            if ( server == null )
            {
                throw new ArgumentNullException("server");
            }
            try
            {
                Reset();

                int remainSlot = server.OpenPublicGamerSlots;
                if ( remainSlot > 0 )
                {
                    networkSession = NetworkSession.Join( server );

                    // ネットワークセッションのイベントハンドラを登録。
                    networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>( GamerJoinedEventHandler );
                    networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);

                    state = NetworkStateType.Lobby;
                }

            }
            catch ( GamerPrivilegeException err )
            {//ゲーマータグエラー
                state = NetworkStateType.GamerTagError;
                LastErrorMessage = err.Message;
            }
            catch ( Exception err )
            {
                state = NetworkStateType.Error;
                LastErrorMessage = err.Message;
            }
        }



        /// <summary>
        /// State becomes Disconnect only when a session existed; Reset then overwrites it with
        /// Initial.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if ( networkSession != null )
                {
                    networkSession.Dispose();
                    networkSession = null;

                    state = NetworkStateType.Disconnect;
                }

            }
            catch ( Exception err )
            {
                state = NetworkStateType.Error;
                LastErrorMessage = err.Message;
            }

        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            Disconnect();

            // This overwrites any Error state set by Disconnect, so afterwards only
            // LastErrorMessage records a failed dispose.
            state = NetworkStateType.Initial;
            framesSinceLastSend = 0;
            // What was written for the old session and never sent (a quit written after the
            // disconnect) must not go out to the next session's partner.
            packetwriter = new PacketWriter();

        }


        /// <summary>
        /// Works only in the lobby and marks just the first local gamer; a session must exist.
        /// </summary>
        public void SetReady()
        {
            if ( networkSession.SessionState == NetworkSessionState.Lobby )
            {
                //1PのみReadyにする
                networkSession.LocalGamers[0].IsReady = true;
            }
        }

        public void ResetReady()
        {
            if ( networkSession.SessionState == NetworkSessionState.Lobby )
            {//ローカルプレイヤー全員のReadyを解除する

                networkSession.ResetReady();

            }
        }

        /// <summary>
        /// ゲーム開始
        /// </summary>
        public void StartGame()
        {
            // Needs every gamer ready. Only the host's StartGame starts the session for both
            // sides; a client just changes its local State to PlayGame.
            if ( IsReady )
            {//Readyだったら

                //ホストが始めたらClientも始まる。
                //Clientが始めてもホストは始まらない。
                if ( networkSession.IsHost )
                    networkSession.StartGame();

                // ステートをゲーム中に変更
                state = NetworkStateType.PlayGame;
            }
        }

        public void EndGame()
        {
            // Has an effect only while playing, then sets State to Cleanup; a session must exist.
            if ( networkSession.SessionState == NetworkSessionState.Playing )
            {//終了

                networkSession.EndGame();

                // ステートをClean up に変更
                state = NetworkStateType.Cleanup;
            }
        }


        private void GamerJoinedEventHandler( object sender, GamerJoinedEventArgs e )
        {
            // The joined gamer may be local, so it is skipped when each local gamer enables voice
            // toward it.
            if ( e.Gamer.HasVoice )
            {
				// Enumerate our local gamers (ignore the new guy, obviously)
                foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers )
                {
                    if ( gamer != e.Gamer )
                    {
                        gamer.EnableSendVoice( e.Gamer, true );
                    }
                }
            }

        }

        private void SessionEndedEventHandler( object sender, NetworkSessionEndedEventArgs e )
        {
        }
        #endregion

    }
}
