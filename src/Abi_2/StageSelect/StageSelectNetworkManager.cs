/*
 * Relays song-select choices between peers while the stage-select scene runs. Update reads every
 * pending packet for each local gamer and passes ChangeSong and SelectSong records to the scene,
 * but only while the guide is hidden and the session is healthy. The Send methods append records
 * to the NetworkManager's shared PacketWriter in the same layout: a type byte, then that type's
 * fields. Initialize must run first, since it fetches the NetworkManager that the other members
 * use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Abi_2.Player;

namespace Abi_2.StageSelect
{
    //ネットワーク
    //現在は対象の島を選択した場合のみのネットワーク対応
    public class  StageSelectNetworkManager : GameComponent
    {
        //ゲームで使うネットワークマネージャー
        private NetworkManager network;

        //シーン
        private StageSelectScene scene;

        //エラーフラグ
        private bool iserror = false;

        //パケットの受け取り
        private PacketReader reader = new PacketReader();

        /// <summary>
        /// Once set by CheckError, this stays true, because nothing in this class clears it.
        /// </summary>
        public bool IsError
        {
            get
            {
                return iserror;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">ゲーム</param>
        /// <param name="scene">ゲームシーン</param>
        public StageSelectNetworkManager(Game game, StageSelectScene scene)
            : base(game)
        {
            this.scene = scene;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // The manager is required, so a missing service fails at initialization rather than on
            // the first packet.
            network = Game.Services.GetService(typeof(NetworkManager)) as NetworkManager;
            if (network == null)
            {
                throw new InvalidOperationException("NetworkManagerが見つかりません");
            }

            base.Initialize();
        }

        /// <summary>
        /// クラスの終了
        /// </summary>
        /// <param name="disposing">マネージ解放</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// コンポーネントの更新
        /// </summary>
        /// <param name="gameTime">ゲームタイム</param>
        public override void Update(GameTime gameTime)
        {
            // While the system guide is shown, no packets are read.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                return;
            }

            // CheckError returns true only for a usable session, so packets are read only then.
            if (CheckError())
            {
                foreach (LocalNetworkGamer localGamer in network.LocalGamers)
                {
                    ReadPacket(localGamer, gameTime);
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// ホストか
        /// </summary>
        /// <returns>ホストかどうか</returns>
        public bool IsServer()
        {
            // Before Initialize has run, these members report false or do nothing instead of
            // throwing.
            if (network == null)
            {
                return false;
            }

            return network.ConnectType == ConnectType.Server;
        }

        /// <summary>
        /// ゲームスタート
        /// </summary>
        public void StartGame()
        {
            if (network != null)
            {
                network.StartGame();
            }
        }

        /// <summary>
        /// セッションを切る
        /// </summary>
        public void KillSession()
        {
            if (network != null)
            {
                network.Reset();
            }
        }


        //ネットワークのエラーチェック
        private bool CheckError()
        {
            NetworkSession session = network.NetworkSession;

            // Any of these conditions sets the error flag and stops packet reading. A session
            // whose last remote gamer has left counts as an error.
            if (network.State == NetworkStateType.Error || session == null || session.RemoteGamers.Count == 0)
            {
                iserror = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// パケットの読み込みと分別
        /// </summary>
        /// <param name="Gamer">ゲーマー情報</param>
        public void ReadPacket(LocalNetworkGamer gamer, GameTime gameTime)
        {
            //パケットが無くなるまで
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(reader, out sender);
                //ローカルから送ってきた場合は無視
                if (sender.IsLocal)
                {
                    // Packets whose sender is a local gamer are skipped whole.
                    continue;
                }

                // A packet can hold several records back to back. Each starts with a one-byte
                // GamePacketType followed by that type's fields.
                while (reader.Length > reader.Position)
                {
                    GamePacketType type = (GamePacketType)reader.ReadByte();

                    switch (type)
                    {
                        // ChangeSong and SelectSong each carry two Int32s, index then level, in
                        // the order the Send methods write them.
                        case GamePacketType.ChangeSong:
                            {
                                int idx = reader.ReadInt32();
                                int level = reader.ReadInt32();

                                scene.NetworkRecvChangeSong(idx,level);
                            }
                            break;
                        case GamePacketType.SelectSong:
                            {
                                int idx = reader.ReadInt32();
                                int level = reader.ReadInt32();

                                scene.NetworkRecvSelectSong(idx, level);
                            }
                            break;
                        default:
                            // An unknown type's field layout is not known, so the rest of the
                            // packet is read and dropped, which also ends the record loop.
                            for (long i = reader.Position; i < reader.Length; i++)
                            {
                                reader.ReadByte();
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// 曲の変更をパケット送信する
        /// </summary>
        /// <param name="idx">島のインデックス１＝ホーム２＝曲選択</param>
        /// <param name="level">難易度</param>
        public void SendChangeSong(int idx,int level)
        {
            // Only appends the record to the NetworkManager's shared writer; this method does not
            // send it.
            PacketWriter writer = network.PacketWriter;

            writer.Write((byte)GamePacketType.ChangeSong);
            writer.Write(idx);
            writer.Write(level);

        }

        /// <summary>
        /// 曲の選択をパケット送信する
        /// </summary>
        /// <param name="idx">曲のインデックス</param>
        /// <param name="level">難易度</param>
        public void SendSelectSong(int idx,int level)
        {
            PacketWriter writer = network.PacketWriter;

            writer.Write((byte)GamePacketType.SelectSong);
            writer.Write(idx);
            writer.Write(level);

        }

        /// <summary>
        /// 終了をパケット送信する
        /// </summary>
        public void SendQuitGame()
        {
            PacketWriter writer = network.PacketWriter;

            // A QuitGame record is the type byte alone, with no fields.
            writer.Write((byte)GamePacketType.QuitGame);
        }


    }
}
