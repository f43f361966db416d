/*
 * Sends an avatar animation ID as a reliable, in-order network message. One static instance is
 * reused: Send fills AnimID and calls DoSend. SendData writes the ID as a 32-bit integer and
 * RecieveData reads it back, so both sides must use the same AnimationID values.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DRANOVAN.XNA.Net;
using DRANOVAN.XNA.Avatars;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class PlayAnimationMessage:Message
    {
        public AnimationID AnimID;
       
        static PlayAnimationMessage Instance = null;

        public override SendDataOptions SendDataOptions
        {
            get
            {
                return SendDataOptions.Reliable | SendDataOptions.InOrder;
            }
        }

        public static void Send(LocalNetworkGamer from, AnimationID animID)
        {
            if (Instance == null)
                Instance = new PlayAnimationMessage();

            Instance.AnimID = animID;

            Instance.DoSend(from);
        }

        private PlayAnimationMessage() { }

        protected override void RecieveData(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            AnimID = (AnimationID)reader.ReadInt32();
        }

        protected override void SendData(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            writer.Write((Int32)AnimID);
        }
    }
}
