/*
 * Joins a session through an invite from a lobby task. StartNetworkProc is polled: while no worker
 * runs, it either finishes by requesting the open stage and sending avatar data (when the manager
 * already reports the Lobby state) or starts a worker thread that calls ConnectInvite.
 * UpdateNetworkProc refreshes the session's gamers and their tag names on each call.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Hound.UI;
using Abi_2.Player;

namespace Abi_2.Lobby
{
    class PrivateClient : LobbyTask
    {
        public PrivateClient(Game game, UIManager uimanager) : base(game, uimanager) { }

        protected override void LoadContent()
        {
            base.LoadContent();
            this.SetNetworkStateText("error16");
        }


        private void ConnectServerThread()
        {
            this.networkManager.ConnectInvite();
            // Keeping networkThread non-null for two more seconds stops StartNetworkProc from
            // starting another connect attempt in that window.
            Thread.Sleep(2000);
            this.networkThread = null;
        }

        protected override bool StartNetworkProc()
        {
            if (this.networkThread == null)
            {
                if (this.networkManager.State == NetworkStateType.Lobby)
                {
                    RequestOpenStage();
                    SendAvatarData();
                    return true;
                }
                // サーバと接続
                this.networkThread = new Thread(ConnectServerThread);
                this.networkThread.Start();
            }
            this.SetNetworkStateText("error16");
            this.SetAllGamersTagName();
            return false;
        }

        protected override bool UpdateNetworkProc()
        {
            this.UpdateSessionAllGamers();
            this.SetNetworkStateText(null);
            this.SetAllGamersTagName();

            return false;
        }

    }
}
