/*
 * Relays a two-player match over an XNA network session. Each local event is appended to the
 * shared NetworkManager's PacketWriter as a type byte followed by its payload. Update drains
 * incoming data for every local gamer and applies records from remote senders to the scene.
 * PlayerList[0] is always the source of outgoing player data and PlayerList[1] the target of
 * incoming player data. The ready, end and score states each pair a flag set by the peer's record
 * with a latch that lets the local record be written once, and both sides clear all of them on
 * reset.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using Abi_2.Player;
using Abi_2.PlayGame;

namespace Abi_2.Stage
{
    public class StageNetworkManager : GameComponent
    {
        /// <summary>
        /// Looked up in Initialize. It stays null until then, so any Send method or flag setter
        /// called earlier would throw.
        /// </summary>
        NetworkManager network;
        PlayGameScene gamescene;
        /// <summary>
        /// One reader is reused for every received packet, and ReceiveData refills it each time.
        /// </summary>
        PacketReader reader = new PacketReader();

        /// <summary>
        /// Set to true by CheckError. Nothing in this class sets it back to false.
        /// </summary>
        bool iserror;
        /// <summary>
        /// Set to true when the peer's SetReady record arrives. The matching latch, sendready, lets
        /// the local SetReady be written at most once per round.
        /// </summary>
        bool isready;
        bool sendready;
        bool isend;
        bool sendend;
        bool issyncscore;
        bool sendscore;

        public bool IsError
        {
            get { return iserror; }
        }

        public bool IsReady
        {
            get { return isready; }
            // The assigned value is ignored. Any assignment, even false, writes SetReady once, and
            // the getter still reports the peer's state.
            set
            {
                if (sendready == false)
                {
                    sendready = true;
                    PacketWriter writer = this.network.PacketWriter;
                    writer.Write((byte)GamePacketType.SetReady);
                }
            }
        }

        public bool IsGameEnd
        {
            get { return isend; }
            // Works like IsReady: the first assignment writes EndGame, and isend reflects only the
            // peer's record.
            set
            {
                if (sendend == false)
                {
                    sendend = true;
                    PacketWriter writer = this.network.PacketWriter;
                    writer.Write((byte)GamePacketType.EndGame);
                }
            }
        }

        public bool IsSyncScore
        {
            get { return issyncscore; }
            // The first assignment writes SyncScore and eight of PlayerList[0]'s values. The
            // SyncScore case reads them back as Int32 in this exact order, so the two lists must
            // change together.
            set
            {
                if (sendscore == false)
                {
                    sendscore = true;
                    PacketWriter writer = this.network.PacketWriter;
                    writer.Write((byte)GamePacketType.SyncScore);
                    writer.Write(this.gamescene.Stage.PlayerList[0].TotalScore);
                    writer.Write(this.gamescene.Stage.PlayerList[0].TwoChainCount);
                    writer.Write(this.gamescene.Stage.PlayerList[0].ThreeChainCount);
                    writer.Write(this.gamescene.Stage.PlayerList[0].FourChainCount);
                    writer.Write(this.gamescene.Stage.PlayerList[0].MAXSS);
                    writer.Write(this.gamescene.Stage.PlayerList[0].PerCussionScore);
                    writer.Write(this.gamescene.Stage.PlayerList[0].TimeBonus);
                    writer.Write(this.gamescene.Stage.PlayerList[0].CatchSepCount);
                }
            }
        }

        public StageNetworkManager(Game game, PlayGameScene scene)
            : base(game)
        {
            this.gamescene = scene;
        }

        public override void Initialize()
        {
            // The NetworkManager must already be registered as a game service, or Initialize
            // throws.
            network = Game.Services.GetService(typeof(NetworkManager)) as NetworkManager;
            if (network == null)
            {
                throw new InvalidOperationException("NetworkManagerが見つかりません");
            }
            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // While the platform guide is open, no data is read, and any queued packets wait for a
            // later frame.
            if (Guide.IsVisible)
            {
                return;
            }

            // Reading is skipped when CheckError reports an error or the session is disconnected.
            if (CheckError() && network.State != NetworkStateType.Disconnect)
            {
                foreach (LocalNetworkGamer gamer in network.LocalGamers)
                {
                    this.ReadPacket(gamer, gameTime);
                }
            }


            base.Update(gameTime);
        }

        public void ReadPacket(LocalNetworkGamer gamer, GameTime gameTime)
        {
            // The outer loop drains every packet waiting for this gamer. The inner loop walks the
            // records inside one packet, because several Send calls can be written before a packet
            // goes out.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);

                // Packets whose sender is local are skipped whole.
                if (!sender.IsLocal)
                {

                    while (reader.Length > reader.Position)
                    {
                        // Each case must read exactly the payload its sender wrote, so that the
                        // next byte read is the next record's type.
                        GamePacketType packet = (GamePacketType)reader.ReadByte();
                        switch (packet)
                        {
                            case GamePacketType.SetReady:
                                isready = true;;
                                break;
                            case GamePacketType.EndGame:
                                isend = true;;
                                break;
                            case GamePacketType.SetPause:
                                bool ispause = reader.ReadBoolean();
                                this.gamescene.SetPause(ispause);
                                break;
                            // Mirrors SendReset on the peer, so both sides can signal ready, end
                            // and score again in the next round.
                            case GamePacketType.SetReset:
                                this.gamescene.Reset();
                                this.isready = false;
                                this.sendready = false;
                                this.isend = this.sendend = this.issyncscore = this.sendscore = false;
                                break;
                            case GamePacketType.NewGame:
                                this.gamescene.ReturnSelect();
                                break;
                            case GamePacketType.QuitGame:
                                this.gamescene.QuitGame();
                                break;
                            case GamePacketType.EracePanel:
                                int eraceid = reader.ReadInt32();
                                this.gamescene.Stage.EraceSep(eraceid);
                                break;
                            case GamePacketType.EraceScorePanel:
                                int eraceScoreid = reader.ReadInt32();
                                this.gamescene.Stage.EraceScorePanel(eraceScoreid);
                                break;
                            case GamePacketType.SyncGauge:
                                // Matches SendGaugeInfo, which sends only the first three stage
                                // gauge values.
                                this.gamescene.Stage.PlayerList[1].TrackPower[0] = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].TrackPower[1] = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].TrackPower[2] = reader.ReadInt32();
                                break;
                            case GamePacketType.SyncScore:
                                this.gamescene.Stage.PlayerList[1].TotalScore = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].TwoChainCount = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].ThreeChainCount = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].FourChainCount = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].MAXSS = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].PerCussionScore = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].TimeBonus = reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].CatchSepCount = reader.ReadInt32();
                                // Only a full SyncScore sets this flag. SyncTotalScore updates the
                                // score without setting it.
                                this.issyncscore = true;
                                break;
                            case GamePacketType.ItemGet:
                                // The item is sent as an int and cast back to ItemType.
                                ItemType item = (ItemType)reader.ReadInt32();
                                this.gamescene.Stage.PlayerList[1].Item = item;
                                this.gamescene.Stage.AudioManager.PlaySE("Common", "SE_36_Touch3");
                                break;
                            case GamePacketType.ItemUse:
                                // A use record has an effect only if an earlier ItemGet gave the
                                // opponent an item other than Invalid.
                                if (this.gamescene.Stage.PlayerList[1].Item != ItemType.Invalid)
                                {
                                    this.gamescene.Stage.PlayerList[1].IsUseItem = true;
                                    this.gamescene.Stage.AudioManager.PlaySE("Common", "SE_00_Decide_re");
                                    // 緑アイテム発動
                                    if (this.gamescene.Stage.PlayerList[1].Item == ItemType.Green)
                                    {
                                        // A green item moves half of each of the four stage gauges
                                        // to the opponent. The additions come before the halving,
                                        // so they use the old values. These values are integers,
                                        // since a compound add into the Int32-filled opponent
                                        // gauge is allowed. For example, a stage value of 9 adds 4
                                        // to the opponent and leaves 4, so the odd unit is lost.
                                        this.gamescene.Stage.PlayerList[1].TrackPower[0] += this.gamescene.Stage.TrackPower[0]/2;
                                        this.gamescene.Stage.PlayerList[1].TrackPower[1] += this.gamescene.Stage.TrackPower[1]/2;
                                        this.gamescene.Stage.PlayerList[1].TrackPower[2] += this.gamescene.Stage.TrackPower[2]/2;
                                        this.gamescene.Stage.PlayerList[1].TrackPower[3] += this.gamescene.Stage.TrackPower[3]/2;
                                        this.gamescene.Stage.TrackPower[0] /= 2;
                                        this.gamescene.Stage.TrackPower[1] /= 2;
                                        this.gamescene.Stage.TrackPower[2] /= 2;
                                        this.gamescene.Stage.TrackPower[3] /= 2;
                                    }
                                }
                                break;
                            case GamePacketType.SyncTotalScore:
                                this.gamescene.Stage.PlayerList[1].TotalScore = reader.ReadInt32();
                                break;
                        }

                    }
                }
            }
        }

        public void KillSession()
        {
            // The null check covers a session killed before Initialize has run.
            if (this.network != null)
            {
                this.network.Disconnect();
            }
        }

        bool CheckError()
        {
            // An Error state, or any state other than Disconnect with no remote gamers left,
            // counts as an error. In that case it returns false, so Update skips reading.
            if (this.network.State == NetworkStateType.Error || 
                (this.network.State != NetworkStateType.Disconnect && this.network.RemoteGamers.Count == 0))
            {
                this.iserror = true;
                return false;
            }
            return true;
        }

        public void SendPauseState(bool flag)
        {
            // Writes SetPause and the flag, which the peer passes to its scene's SetPause.
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.SetPause);
            writer.Write(flag);
        }

        public void SendReset()
        {
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.SetReset);
            // Clears the local flags and latches to match what the peer does when it receives
            // SetReset.
            this.isready = false;
            this.sendready = false;
            this.isend = this.sendend = this.issyncscore = this.sendscore = false;
        }

        public void SendQuit()
        {
            PacketWriter writer = this.network.PacketWriter;
            // The peer answers this record by calling QuitGame on its scene.
            writer.Write((byte)GamePacketType.QuitGame);
        }

        public void SendNewGame()
        {
            PacketWriter writer = this.network.PacketWriter;
            // The peer answers this record by calling ReturnSelect on its scene.
            writer.Write((byte)GamePacketType.NewGame);
        }

        public void SendEracePanel(int id)
        {
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.EracePanel);
            // The id is written as the record's payload, and the peer passes it to EraceSep.
            writer.Write(id);
        }

        public void SendEraceScorePanel(int id)
        {
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.EraceScorePanel);
            // The peer passes this id to EraceScorePanel.
            writer.Write(id);
        }

        public void SendGaugeInfo()
        {
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.SyncGauge);
            // Only gauges 0 to 2 are sent, although the green item moves four.
            writer.Write(this.gamescene.Stage.TrackPower[0]);
            writer.Write(this.gamescene.Stage.TrackPower[1]);
            writer.Write(this.gamescene.Stage.TrackPower[2]);
        }

        public void SendItemGet(ItemType item)
        {
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.ItemGet);
            // Written as an int so that the ItemGet case can read it back with ReadInt32.
            writer.Write((int)item);
        }

        public void SendItemUse()
        {
            PacketWriter writer = this.network.PacketWriter;
            // No payload. The peer's effect depends on the item it last recorded through ItemGet.
            writer.Write((byte)GamePacketType.ItemUse);
        }

        public void SendTotalScore()
        {
            PacketWriter writer = this.network.PacketWriter;
            writer.Write((byte)GamePacketType.SyncTotalScore);
            // Sends only the total score. This is a lighter update than the IsSyncScore setter and
            // has no once-only latch.
            writer.Write(this.gamescene.Stage.PlayerList[0].TotalScore);
        }
    }
}
