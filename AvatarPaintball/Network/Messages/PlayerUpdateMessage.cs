/*
 * Network message carrying a player's pose and movement input to peers. Send copies the position,
 * rotation and speed multiplier from the local player, and the left thumbstick axes from its
 * controller, into a single reused static instance. Receivers call Apply to push those values onto
 * the remote player entity and drive its animation. Fields are written and read in the same order:
 * position, rotation, walk, strafe, speed multiplier.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Input;
using DRANOVAN.XNA.Net;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class PlayerUpdateMessage : Message
    {
        public Microsoft.Xna.Framework.Vector3 LocalPosition;
        public Microsoft.Xna.Framework.Quaternion LocalRotation;
        public float WalkAmount;
        public float StrafeAmount;
        public float SpeedMult;

        private PlayerUpdateMessage()
        {

        }

        public void Apply(PlayerEntity netplayer)
        {
            netplayer.LocalPosition = this.LocalPosition;
            netplayer.LocalRotation = this.LocalRotation;


            netplayer.SpeedMult = this.SpeedMult;

            // The remote animation follows the sender's raw stick values, walk from Y and strafe
            // from X.
            netplayer.UpdateAnimation(this.WalkAmount, this.StrafeAmount);
        }

        static PlayerUpdateMessage Instance;

        public static void Send(Microsoft.Xna.Framework.Net.LocalNetworkGamer from,PlayerEntity player, GameController controller)
        {
            if (Instance == null)
                Instance = new PlayerUpdateMessage();

            Instance.LocalPosition = player.LocalPosition;
            Instance.LocalRotation = player.LocalRotation;

            Instance.SpeedMult = player.SpeedMult;
            // Walk is the left stick's forward axis and strafe its sideways axis, each in the
            // range -1 to 1.
            Instance.WalkAmount = controller.CurrentState.ThumbSticks.Left.Y;
            Instance.StrafeAmount = controller.CurrentState.ThumbSticks.Left.X;

            Instance.DoSend(from);
        }

        public override Microsoft.Xna.Framework.Net.SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder; }
        }

        protected override void RecieveData(PacketReader read)
        {
            this.LocalPosition = read.ReadVector3();
            this.LocalRotation = read.ReadQuaternion();

            WalkAmount = read.ReadSingle();
            StrafeAmount = read.ReadSingle();
            SpeedMult = read.ReadSingle();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(this.LocalPosition);
            writer.Write(this.LocalRotation);
            writer.Write(WalkAmount);
            writer.Write(StrafeAmount);
            writer.Write(SpeedMult);
        }
    }
}
