/*
 * Sends a player's gun type over the network. Send fills in one reused instance and transmits it.
 * The type is written as an Int32 and read back into the enum.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Net;
    using DRANOVAN.XNA.Input;
    using DRANOVAN.XNA.Net;
    using DRANOVAN.XNA.Audio;

    public class GunChangeMessage : Message
    {

        /// <summary>
        /// Created lazily on the first Send and then reused, so each call overwrites GunType before
        /// sending.
        /// </summary>
        private static GunChangeMessage Instance = null;

        public static void Send(LocalNetworkGamer from, Gun.GunTypes gunType)
        {
            if (Instance == null)
                Instance = new GunChangeMessage();

            Instance.GunType = gunType;
            Instance.DoSend(from);
        }

        public Gun.GunTypes GunType;

        private GunChangeMessage()
            : base()
        { }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // The cast does no range check, so any integer received becomes a Gun.GunTypes value.
            GunType = (Gun.GunTypes)reader.ReadInt32();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((Int32)GunType);
        }

    }
}
