/*
 * Hosts a private two-player lobby. StartNetworkProc launches a worker thread that opens an invite
 * server, and waits until the network manager reaches the Lobby state. UpdateNetworkProc then
 * refreshes the gamer list every frame and sends the host's avatar once the guest's has arrived.
 * Until exactly two gamers are present, the connect button shows the invite label and opens the
 * friend-invite dialog instead of signalling ready.
 */
namespace Abi_2.Lobby
{
    using System;
    using System.Threading;
    using Hound.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Abi_2.Player;



    /// <summary>
    /// プライベート対戦を作成
    /// </summary>
    class PrivateServer : LobbyTask
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game"></param>
        /// <param name="uimanager"></param>
        public PrivateServer(Game game, UIManager uimanager)
            : base(game, uimanager)
        {
        }

        /// <summary>
        /// 初回ロード時処理
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // Set right after loading, so the status text shows while the server is still
            // starting.
            SetNetworkStateText("createlobby-title");

            // 招待へ一時変更
            SkinNode skinNode = (SkinNode)uiBtnConnect.NodeData;
            skinNode.Parts = "invitefriend";
            uiBtnConnect.ReflectNodeData();

            uiBtnConnect.PushEndEvent += Button_PushEndEvent;
        }


        /// <summary>
        /// ネットワーク開始プロセス
        /// </summary>
        /// <returns></returns>
        protected override bool StartNetworkProc()
        {
            // The worker clears networkThread itself when it finishes, so if the Lobby state has
            // not been reached by then, a later frame starts another server thread.
            if (networkThread == null && networkManager.State != NetworkStateType.Lobby)
            {
                // サーバー起動
                networkThread = new Thread(CreateServerThread);
                networkThread.Start();
            }

            SetNetworkStateText("createlobby-title");
            SetAllGamersTagName();

            // ロビー画面にくるのを待つ
            if (networkManager.State == NetworkStateType.Lobby)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ネットワーク更新プロセス
        /// </summary>
        /// <returns></returns>
        protected override bool UpdateNetworkProc()
        {
            // Session flags are refreshed first, so the status text, name slots and avatar send
            // below reflect this frame's gamers.
            UpdateSessionAllGamers();
            SetNetworkStateText(null);
            SetAllGamersTagName();

            // アバター情報受信できてないとおくれない
            if (isRecvAvatarData && !isSendAvatarData)
            {
                SendAvatarData();
            }

            // Always false, so this lobby stays in TASKPROC_UPDATE and ends only through
            // IsReadyAll, IsReturn or IsError.
            return false;
        }

        /// <summary>
        /// キーロック中
        /// </summary>
        protected override void CheckLobbyReadyEnable()
        {
            SkinNode skinNode = (SkinNode)uiBtnConnect.NodeData;

            // Any count other than two keeps the button enabled as an invite button with the Up
            // press type, bypassing the base ready logic.
            if (networkManager.AllGamer.Count != MAXGAMERS)
            {
                skinNode.Parts = "invitefriend";
                uiBtnConnect.Enable = true;
                uiBtnConnect.ReflectNodeData();

                ButtonNode node = (ButtonNode)uiBtnConnect.NodeData;
                node.PressType = PadPressType.Up;
            }
            else
            {
                skinNode.Parts = "join";
                uiBtnConnect.ReflectNodeData();
                base.CheckLobbyReadyEnable();
            }
        }

        /// <summary>
        /// ノードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void Button_PushEndEvent(object sender, ref UIPushEventArg arg)
        {
            // フレンド招待モードなら
            if (networkManager.AllGamer.Count != MAXGAMERS)
            {
                // Uses the same count test as CheckLobbyReadyEnable, so the invite dialog opens
                // only while the button carries the invite label.
                if (arg.Type == PadPressType.Up)
                {
                    Guide.ShowGameInvite(Get1PPadIndex(), null);
                }
            }
        }

        /// <summary>
        /// サーバー作成
        /// INVITEだとスタックしてるご様子
        /// </summary>
        private void CreateServerThread()
        {
            // とりあえずインビ開く
            networkManager.StartInviteServer();
            // Holds this thread, and any Disconnect waiting on it, for two seconds before the
            // reference is cleared.
            Thread.Sleep(2000);

            networkThread = null;
        }
    }
}
