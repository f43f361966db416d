/*
 * Sends a pair of integers, Seed and Shots, to other gamers in order and reliably. The static Send
 * reuses one lazily created instance, overwrites both fields and hands it to DoSend. Received
 * packets fill the fields through RecieveData.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class ShootMessage : DRANOVAN.XNA.Net.Message
    {
        #region Public Fields
        public int Seed;
        public int Shots;
        static ShootMessage Instance;
        #endregion
        #region Constructor
        public ShootMessage(int seed, int shots)
        {
            this.Seed = seed;
            this.Shots = shots;
        }
        #endregion

        #region Static methods
        public static void Send(LocalNetworkGamer from, int seed, int shots)
        {
            if (Instance == null)
            {
                Instance = new ShootMessage();
            }

            Instance.Seed = seed;
            Instance.Shots = shots;
            Instance.DoSend(from);
        }
        #endregion

        #region Private Constructor
        /// <summary>
        /// The parameterless constructor is reached only through Send, which keeps a single shared
        /// instance.
        /// </summary>
        private ShootMessage() { }
        #endregion

        #region Public Overrides

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.Reliable; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // Reads in the same order SendData writes, Seed then Shots, so changing one side alone
            // breaks the packet format.
            Seed = reader.ReadInt32();
            Shots = reader.ReadInt32();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(Seed);
            writer.Write(Shots);
        }
        #endregion
    }
}
