// Stand-in for XNA 3.1 LocalNetworkGamer: a gamer of this machine; SendData queues the packet for
// every machine of the session (this one included), NetworkSession.Update hands it to the local
// gamers, ReceiveData reads it. Voice does nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<byte[], NetworkGamer>> inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, GamerRecord record)
            : base(session, record)
        {
        }

        public SignedInGamer SignedInGamer { get { return Record.SignedInGamer; } }

        public bool IsDataAvailable
        {
            get { lock (NetworkSession.Sync) return inbox.Count > 0; }
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (IsDisposed)
                throw new ObjectDisposedException("LocalNetworkGamer");
            Session.Send(this, data.TakeData(), recipient);
        }

        // Fills data with the oldest packet received (0 and no sender when there is none).
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            KeyValuePair<byte[], NetworkGamer> packet;
            lock (NetworkSession.Sync)
            {
                if (inbox.Count == 0)
                {
                    data.SetData(new byte[0]);
                    sender = null;
                    return 0;
                }
                packet = inbox.Dequeue();
            }
            data.SetData(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        internal void Receive(byte[] data, NetworkGamer sender)
        {
            lock (NetworkSession.Sync)
                inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(data, sender));
        }
    }
}
