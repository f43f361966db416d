/*
 * Carries a high score table over the network as one reliable, in-order message. Send reuses a
 * single lazily created static instance, stores the table in it and calls the base DoSend;
 * SendData writes the table with Save, and RecieveData builds a new HighScoreManager and loads it
 * from the packet.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class HighScoreMessage : DRANOVAN.XNA.Net.Message
    {
        public HighScoreManager HighScores;

        private static HighScoreMessage Instance;

        /// <summary>
        /// Private, so instances only come from Send within this class.
        /// </summary>
        private HighScoreMessage()
            : base()
        {

        }

        public static void Send(LocalNetworkGamer from, HighScoreManager highScores)
        {
            if (Instance == null)
            {
                Instance = new HighScoreMessage();
            }

            // The shared instance keeps the last table sent until the next Send replaces it.
            Instance.HighScores = highScores;
            Instance.DoSend(from);

        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // Each receive makes a new manager rather than loading into an existing one.
            this.HighScores = new HighScoreManager();
            this.HighScores.Load(reader);
        }

        protected override void SendData(PacketWriter writer)
        {
            this.HighScores.Save(writer);
        }
    }
}
