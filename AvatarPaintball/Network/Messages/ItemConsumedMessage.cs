/*
 * Network message telling peers whether a game item, identified by its ID, was consumed. The wire
 * format is the item ID as a 32-bit integer followed by the flag, and RecieveData must read them
 * in the same order that SendData writes them.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Input;
using DRANOVAN.XNA.Net;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class ItemConsumedMessage : Message
    {
        public int ItemID;
        public bool Consumed;

        private ItemConsumedMessage()
        {

        }

        /// <summary>
        /// One instance is reused by every Send call, so its fields always hold the last values
        /// sent.
        /// </summary>
        static ItemConsumedMessage Instance;

        public static void Send(Microsoft.Xna.Framework.Net.LocalNetworkGamer from, GameItemEntity item,bool consumed)
        {
            if (Instance == null)
                Instance = new ItemConsumedMessage();
            
            Instance.ItemID = item.ID;
            Instance.Consumed = consumed;
            Instance.DoSend(from);
        }

        protected override void RecieveData(PacketReader reader)
        {
           this.ItemID = reader.ReadInt32();
            this.Consumed = reader.ReadBoolean();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(ItemID);
            writer.Write(Consumed);
        }

        public override Microsoft.Xna.Framework.Net.SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.ReliableInOrder; }
        }
    }
}
