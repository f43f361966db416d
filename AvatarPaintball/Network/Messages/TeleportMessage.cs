/*
 * Moves a remote player. Send fills one reused static instance with a position, a rotation and a
 * leave-effect flag, then sends it in order and reliably. The receiver's RecieveData reads the
 * values back, and Apply places the given PlayerEntity there and plays the teleport effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class TeleportMessage : DRANOVAN.XNA.Net.Message
    {
        #region Fields
        public bool PlayLeaveEffect;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
        /// <summary>
        /// All Send calls share this one instance, so its fields hold the last teleport sent.
        /// </summary>
        static TeleportMessage Instance;
        #endregion
        #region Private Constructor
        private TeleportMessage()
        {
        }
        #endregion

        #region Destination functions

        public void Apply(PlayerEntity netplayer)
        {
            // This call runs before the position changes, so it sees the player still at the old
            // spot; the call after the move sees the new spot.
            if (PlayLeaveEffect)
            {
                netplayer.PlayTeleportEffect(AvatarPaintballGame.Instance._environment);
            }
            netplayer.LocalPosition = LocalPosition;
            netplayer.LocalRotation = LocalRotation;
            netplayer.PlayTeleportEffect(AvatarPaintballGame.Instance._environment);
        }
        #endregion

        #region Public Static Methods
        public static void Send(LocalNetworkGamer gamer, Vector3 pos, Quaternion rot, bool playLeaveEffect)
        {
            if (Instance == null)
            {
                Instance = new TeleportMessage();
            }

            Instance.LocalPosition = pos;
            Instance.LocalRotation = rot;
            Instance.PlayLeaveEffect = playLeaveEffect;
            Instance.DoSend(gamer);
        }
        #endregion

        #region Overriden Methods
        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.Reliable; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // The read order must mirror SendData exactly: Vector3, then Quaternion, then Boolean.
            LocalPosition = reader.ReadVector3();
            LocalRotation = reader.ReadQuaternion();
            PlayLeaveEffect = reader.ReadBoolean();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(LocalPosition);
            writer.Write(LocalRotation);
            writer.Write(PlayLeaveEffect);
        }
        #endregion
    }
}
