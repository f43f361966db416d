// Stand-in for the XNA Framework 3.1 network gamers (Windows / Xbox 360 only), written for this project from its
// callers. A console's own gamers in a session are LocalNetworkGamers, the other consoles' plain NetworkGamers.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        private readonly NetworkSession _session;
        private readonly byte _id;

        internal NetworkGamer(NetworkSession session, string gamertag, byte id)
            : base(gamertag)
        {
            _session = session;
            _id = id;
        }

        public byte Id
        {
            get { return _id; }
        }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        /// <summary>The creator of the session, gamer 0, hosts it.</summary>
        public bool IsHost
        {
            get { return _id == 0; }
        }

        internal NetworkSession Session
        {
            get { return _session; }
        }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private sealed class Packet
        {
            public byte[] Data;
            public NetworkGamer Sender;
        }

        private readonly SignedInGamer _signedInGamer;
        private readonly Queue<Packet> _inbox = new Queue<Packet>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, byte id)
            : base(session, signedInGamer.Gamertag, id)
        {
            _signedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer
        {
            get { return _signedInGamer; }
        }

        public bool IsDataAvailable
        {
            get { return _inbox.Count > 0; }
        }

        /// <summary>Queues the writer's bytes for every gamer of the session, this one included, and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(data.TakeData(), this);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet = _inbox.Dequeue();
            data.Fill(packet.Data);
            sender = packet.Sender;
            return packet.Data.Length;
        }

        internal void Deliver(byte[] data, NetworkGamer sender)
        {
            _inbox.Enqueue(new Packet { Data = data, Sender = sender });
        }
    }
}
