/*
 * Runs a custom-match browser. Each time the refresh timer ticks, a worker thread searches for
 * sessions, and SelectServer lists up to four host gamertags as text nodes. Pressing A on a
 * focused entry starts a second worker, which searches again and joins the session with that host.
 * StartNetworkProc is polled repeatedly and reads a null networkThread as no worker running; each
 * worker signals this by clearing the field as its last step. When the lobby state is reached, the
 * poll requests the stage, sends avatar data and returns true.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Hound.UI;
using Abi_2_Library.Utility;
using Abi_2.Player;
using Timer = Abi_2_Library.Utility.Timer;

namespace Abi_2.Lobby
{
    /// <summary>
    /// カスタムマッチ
    /// </summary>
    class CustomMatch : LobbyTask
    {
        /// <summary>
        /// StartStateのとりうる状態
        /// </summary>
        private enum STARTSTATE
        {
            FIND,       // サーバー検索中
            CONNECT,    // サーバーに接続中
        }

        /// <summary>
        /// Number of FIND polls that show the failure key after a connect ends outside the lobby;
        /// connectFailedCnt counts down from this value.
        /// </summary>
        private const int CONNECTFAILEDCNT = 300;   // サーチリストを作っている時間

        /// <summary>
        /// Replaced by whichever worker finishes a search, and read on each poll on the main
        /// thread; while it is null, nothing is listed.
        /// </summary>
        private AvailableNetworkSessionCollection serverList;   // サーバーリスト
        /// <summary>
        /// Host gamertag picked with the A button; ConnectServerThread joins the session whose host
        /// has this exact tag.
        /// </summary>
        private string serverTag = "";                          // 選択したサーバーのタグ名
        private Timer listRefreshTimer;     // リストリフレッシュタイマー

        private STARTSTATE startState;  // このクラスのステート
        private int connectFailedCnt;   // サーチリストを作っている時間

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">ゲーム</param>
        /// <param name="uimanager">UIマネージャ</param>
        public CustomMatch(Game game, UIManager uimanager) : base(game, uimanager)
        {
            serverList = null;
            startState = STARTSTATE.FIND;
            connectFailedCnt = 0;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            SetNetworkStateText("error16");

            // リスト再取得タイマー作っとく
            listRefreshTimer = new Timer();
            // The first search waits for this timer's first tick; after that, the timer is reset
            // with an end of 2000 whenever a search starts.
            listRefreshTimer.Start();
        }

        /// <summary>
        /// サーバー検索スレッド
        /// </summary>
        private void FindServerThread()
        {
            serverList = networkManager.FindServer();
            networkThread = null;
        }

        /// <summary>
        /// サーバー検索してtagが合うサーバーにつなぐスレッド
        /// </summary>
        private void ConnectServerThread()
        {
            if (serverTag.Length == 0)
            {
                throw new Exception("サーバー名が無い");
            }
            // Searching again means the join uses a session object from a fresh search, and the
            // fresh list also replaces the displayed one. If no host matches, the thread just ends
            // and StartNetworkProc counts it as a failed connect.
            serverList = networkManager.FindServer();
            foreach (AvailableNetworkSession session in serverList)
            {
                if (session.HostGamertag == serverTag)
                {
                    networkManager.StartClient(session);
                    break;
                }
            }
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
                // ロビーに入ったら抜ける
                if (networkManager.State == NetworkStateType.Lobby)
                {   // 接続済

                    RequestOpenStage();
                    SendAvatarData();

                    return true;
                }
                else if (startState == STARTSTATE.CONNECT)
                {   // 通信失敗

                    // サーバー接続に失敗したら
                    connectFailedCnt = CONNECTFAILEDCNT;
                    // The connect worker has ended without reaching the lobby, so the failure key
                    // is shown and browsing resumes; the next search still waits for the timer.
                    startState = STARTSTATE.FIND;
                }
                else if (listRefreshTimer.Tick(gameTime))
                {   // 接続候補リスト更新

                    // 共通通信準備は終了したので、前の通信スレッド起動を許可
                    listRefreshTimer.Reset(0f, 2000);
                    listRefreshTimer.Start();

                    // サーバー検索スレッド開始
                    networkThread = new Thread(FindServerThread);
                    networkThread.Start();
                    startState = STARTSTATE.FIND;
                }
            }

            // スレッドが処理できているなら系更新を行う
            SelectServer();
            // Runs after SelectServer has disabled the nodes beyond the list, so focus on a node
            // that just emptied moves within the same poll.
            CheckServerListFocus();

            if (startState == STARTSTATE.FIND)
            {
                // 検索
                if (connectFailedCnt > 0)
                {
                    // For example, after a failed connect the counter starts at 300, so the
                    // failure key shows for the next 300 polls before the searching key returns.
                    connectFailedCnt--;
                    SetNetworkStateText("error14");
                }
                else
                {
                    SetNetworkStateText("error16");
                }
            }
            else
            {
                SetNetworkStateText("tryconnect");
            }
            
            return false;
        }

        /// <summary>
        /// サーバーをリストから選ぶ
        /// </summary>
        private void SelectServer()
        {
            // テキスト初期化
            foreach (UITextNodeAdapter tx in uiTxtList)
            {
                tx.NodeData.Text = "";
                tx.Enable = false;
            }

            if (serverList != null)
            {
                bool selected = false;
                // At most four entries are listed; with six sessions found, only indices 0 to 3
                // are listed and selectable.
                int cnt = (serverList.Count > 4) ? 4 : serverList.Count;
                for (int idx = 0; idx < cnt; idx++)
                {
                    uiTxtList[idx].NodeData.Text = serverList[idx].HostGamertag;
                    uiTxtList[idx].Enable = true;
                    if (!selected && startState == STARTSTATE.FIND)
                    {
                        selected = CheckStartClient(uiTxtList[idx], idx);
                    }
                }
                if (selected)
                {
                    if (networkThread != null)
                    {   // 前に起動したスレッドがあるだろうから待つ
                        // A search worker may still be running here; waiting for it keeps it from
                        // later clearing networkThread after the connect worker has been stored
                        // there.
                        networkThread.Join();
                    }
                    // サーバ検索&つなぐスレッドを起動させる
                    networkThread = new Thread(ConnectServerThread);
                    networkThread.Start();
                    startState = STARTSTATE.CONNECT;
                }
            }
        }

        /// <summary>
        /// サーバー一つのクリック確認
        /// </summary>
        /// <param name="tx">テキスト</param>
        /// <param name="idx">名前をつけるためのインデックス</param>
        /// <returns>クリックしたか</returns>
        private bool CheckStartClient(UITextNodeAdapter tx, int idx)
        {
            GamePadState newState = Get1PPadState();
            bool result = false;

            if (idx < serverList.Count &&
                tx.Equals(lobbyScene.Focus))
            {
                // Tests whether A is held, not newly pressed, so any poll with A down on the
                // focused entry selects it.
                if (newState.Buttons.A == ButtonState.Pressed)
                {
                    serverTag = serverList[idx].HostGamertag.Substring(0);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// フォーカスが入っている箇所がUITextNodeAdapterじゃない場合上に移動させる
        /// </summary>
        /// <returns>移動したか</returns>
        private bool CheckServerListFocus()
        {
            //　サーバー指定用UIノード反応テスト
            for (int idx = uiTxtList.Count - 1; idx >= 0; idx--)
            {
                if (!uiTxtList[idx].Enable &&
                    uiTxtList[idx].Equals(lobbyScene.Focus))
                {
                    // Focus moves to the nearest enabled entry above the focused one, checking
                    // only the first three nodes; for example, focus on index 3 with only two
                    // servers listed goes to Txt2.
                    if (idx >= 3 && uiTxtList[2].Enable)
                    {
                        lobbyScene.ChangeFocus("Txt3", UINaviType.None);    // サーバー３
                    }
                    else if (idx >= 2 && uiTxtList[1].Enable)
                    {
                        lobbyScene.ChangeFocus("Txt2", UINaviType.None);    // サーバー２
                    }
                    else if (idx >= 1 && uiTxtList[0].Enable)
                    {
                        lobbyScene.ChangeFocus("Txt1", UINaviType.None);    // サーバー１
                    }
                    else
                    {
                        // サーバーはたっていないのでもどる
                        lobbyScene.ChangeFocus("Back", UINaviType.None);    // Backボタン
                        // With no servers listed, focus goes to the Back button and the connect
                        // button shows as disabled.
                        uiBtnConnect.SetNamedFrame("Disable");    // つなぐボタン無効化
                    }
                    return true;
                }
            }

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
