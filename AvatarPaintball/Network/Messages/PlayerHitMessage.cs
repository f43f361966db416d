/*
 * Network message telling peers which gamer a paint ball hit, sent reliably and in order. The
 * payload is only the hit gamer's one-byte id, written into a single shared instance that Send
 * creates on first use and overwrites on each call.
 */
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Net;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class PlayerHitMessage : Message
    {
        static PlayerHitMessage Instance;
        public byte HitGamerID;

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.Reliable; }
        }

        PlayerHitMessage() { }

        public static void Send(LocalNetworkGamer from, NetworkGamer gamer)
        {
            if (Instance == null)
            {
                Instance = new PlayerHitMessage();
            }
            Instance.HitGamerID = gamer.Id;
            Instance.DoSend(from);
        }

        protected override void RecieveData(PacketReader reader)
        {
            this.HitGamerID = reader.ReadByte();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(HitGamerID);
        }
    }
}
