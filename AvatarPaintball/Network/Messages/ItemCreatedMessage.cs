/*
 * Network message announcing a newly spawned item: Send copies the item's type, id,
 * parent-relative position and remaining lifetime into one shared instance and sends it reliably
 * and in order, and the receiver calls CreateItem to build a matching item at that position. The
 * field order written by SendData must match the order RecieveData reads.
 */
using System;
using System.Linq;
using DRANOVAN.XNA.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using System.IO;
using DRANOVAN.XNA.Avatars;


namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class ItemCreatedMessage : Message
    {
        /// <summary>
        /// Created on the first Send and reused afterwards, so each call overwrites the previous
        /// values.
        /// </summary>
        static ItemCreatedMessage Instance;
        public GameItemTypes ItemType;
        public int ItemID;
        public Vector3 Location;
        public TimeSpan LifeTime;

        public static void Send(LocalNetworkGamer from, GameItemEntity item)
        {
            if (Instance == null)
            {
                Instance = new ItemCreatedMessage();
            }
            Instance.ItemType = item.ItemType;
            Instance.ItemID = item.ID;
            Instance.Location = item.LocalPosition;
            Instance.LifeTime = item.LifeTime;
            Instance.DoSend(from);
        }
        ItemCreatedMessage()
        {

        }



        public GameItemEntity CreateItem()
        {
            GameItemEntity item = null;
            // Dummy avatars are built from the game's random generator; every other type goes
            // through Powerup.Create, which may reuse a detached pooled powerup.
            if (ItemType == GameItemTypes.DummyAvatar)
            {
                item = DummyAvatar.Create(AvatarPaintballGame.Instance._rand, this.ItemID, this.LifeTime);
            }
            else
            {
                item = Powerups.Powerup.Create(ItemType, ItemID, LifeTime);
            }
            item.LocalPosition = this.Location;
            item.OnCreated();
            return item;
        }

        protected override void RecieveData(PacketReader reader)
        {
            this.ItemType = (GameItemTypes)reader.ReadInt32();
            this.ItemID = reader.ReadInt32();
            this.Location = reader.ReadVector3();
            this.LifeTime = TimeSpan.FromSeconds(reader.ReadDouble());
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)ItemType);
            writer.Write(this.ItemID);
            writer.Write(Location);
            // The lifetime travels as a double holding total seconds.
            writer.Write(this.LifeTime.TotalSeconds);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.Reliable; }
        }

    }
}
