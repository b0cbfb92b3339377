/*
 * Joins the first session that any background search finds. StartNetworkProc is polled, and
 * whenever no search thread is running it does one of two things. Once the lobby state is reached,
 * it requests the stage, sends avatar data and returns true; otherwise it starts another
 * FindServerThread. The thread clears networkThread as its last step, which is the signal the
 * polling code waits for.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Hound.UI;

using Abi_2.Player;

namespace Abi_2.Lobby
{
    /// <summary>
    /// クイックマッチ
    /// </summary>
    class QuickMatch : LobbyTask
    {
        /// <summary>
        /// ロビー画面つくる
        /// </summary>
        /// <param name="game">ゲーム</param>
        /// <param name="uimanager">UIマネージャ</param>
        public QuickMatch(Game game, UIManager uimanager) : base(game, uimanager)
        {
        }


        protected override void LoadContent()
        {
            base.LoadContent();
            SetNetworkStateText("error16");
        }

        /// <summary>
        /// サーバーを探してClientとして起動する
        /// </summary>
        private void FindServerThread()
        {
            AvailableNetworkSessionCollection serverList = networkManager.FindServer();

            if (serverList != null && serverList.Count > 0)
            {
                // サーバーが１つでも見つかったら先頭のサーバーに入る
                networkManager.StartClient(serverList[0]);
            }

            // Keeps networkThread set for 2000 ms after each attempt, so searches and join
            // attempts start at most once per two seconds plus the search time.
            Thread.Sleep(2000);
            networkThread = null;
        }

        /// <summary>
        /// 起動直後の処理
        /// </summary>
        /// <returns>次への移行</returns>
        protected override bool StartNetworkProc()
        {
            if (networkThread == null)
            {
                if (networkManager.State == NetworkStateType.Lobby)
                {
                    // ロビーに入ったら抜ける
                    RequestOpenStage();
                    SendAvatarData();

                    return true;
                }

                // サーバー検索スレッド起動
                networkThread = new Thread(FindServerThread);
                networkThread.Start();
            }

            // Set on every poll, including while a search thread is running.
            SetNetworkStateText("error16");
            SetAllGamersTagName();

            return false;
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <returns>次への移行</returns>
        protected override bool UpdateNetworkProc()
        {
            UpdateSessionAllGamers();
            SetNetworkStateText(null);
            SetAllGamersTagName();

            return false;
        }
    }
}
