/*
 * Sends a local gamer's avatar description to the session in two steps. Send starts an
 * asynchronous fetch from gamer services. The callback checks that the gamer is still in the
 * current session, copies the description bytes into one shared instance and passes it to
 * Message.DoSend. On the receiving side, Message.Read creates a fresh instance and RecieveData
 * fills it from a length-prefixed byte block, the layout that SendData writes.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Games;

namespace DRANOVAN.XNA.Net
{
    /// <summary>
    /// Carries a gamer's avatar description.
    /// </summary>
    public class AvatarDescriptionMessage : Message
    {
        #region Fields

        /// <summary>
        /// Shared by every send; its bytes are overwritten just before each DoSend.
        /// </summary>
        private static AvatarDescriptionMessage Instance;

        #endregion

        #region Constructor

        /// <summary>
        /// A private constructor is enough, because Message.Read creates instances with non-public
        /// constructors allowed.
        /// </summary>
        private AvatarDescriptionMessage()
        {
        }

        #endregion

        #region Properties

        public byte[] AvatarDescriptionData { get; private set; }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        #endregion

        #region Send

        /// <summary>
        /// Fetches the gamer's avatar description and sends it once it arrives.
        /// </summary>
        public static void Send(LocalNetworkGamer from)
        {
            AvatarDescription.BeginGetFromGamer(from.SignedInGamer, OnGetDescription, from);
        }

        private static void OnGetDescription(IAsyncResult result)
        {
            LocalNetworkGamer from = (LocalNetworkGamer)result.AsyncState;
            AvatarDescription description = AvatarDescription.EndGetFromGamer(result);

            // The gamer may have left the session while the description was fetched.
            NetworkSession session = DRANOVANGame.Current == null ? null : DRANOVANGame.Current.CurrentNetworkSession;
            if (session == null || !session.LocalGamers.Contains(from))
            {
                return;
            }

            if (Instance == null)
            {
                Instance = new AvatarDescriptionMessage();
            }

            Instance.AvatarDescriptionData = description.Description;
            Instance.DoSend(from);
        }

        #endregion

        #region Message Overrides

        /// <summary>
        /// The length comes first so that ReadBytes takes exactly the description's bytes and
        /// leaves the reader at whatever follows.
        /// </summary>
        protected override void RecieveData(PacketReader reader)
        {
            int length = reader.ReadInt32();
            AvatarDescriptionData = reader.ReadBytes(length);
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(AvatarDescriptionData.Length);
            writer.Write(AvatarDescriptionData);
        }

        #endregion
    }
}
