// Stand-in for the XNA Framework 3.1 avatar API (Xbox 360 only), written for this project from its callers.
// The skeleton is the stand-in's own: 71 bones, bind pose of plain translations, wrists about 1 m above the feet.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male,
    }

    public enum AvatarRendererState
    {
        Ready = 1,
        Unavailable,
    }

    public struct AvatarExpression
    {
    }

    /// <summary>The named bones of the stand-in skeleton (values = bone index); bones 22 to 70 are unnamed.</summary>
    public enum AvatarBone
    {
        Root,
        BackLower,
        Hip,
        Waist,
        LegLeft,
        LegRight,
        KneeLeft,
        KneeRight,
        AnkleLeft,
        AnkleRight,
        ToeLeft,
        ToeRight,
        BackUpper,
        Chest,
        Neck,
        Head,
        ShoulderLeft,
        ShoulderRight,
        ElbowLeft,
        ElbowRight,
        LeftWrist,
        RightWrist,
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        Stand6,
        Stand7,
        Clap,
        Wave,
        Celebrate,
        FemaleIdleCheckNails,
        FemaleIdleLookAround,
        FemaleIdleShiftWeight,
        FemaleIdleFixShoe,
        FemaleAngry,
        FemaleConfused,
        FemaleLaugh,
        FemaleCry,
        FemaleShocked,
        FemaleYawn,
        MaleIdleLookAround,
        MaleIdleStretch,
        MaleIdleShiftWeight,
        MaleIdleCheckHand,
        MaleAngry,
        MaleConfused,
        MaleLaugh,
        MaleCry,
        MaleSurprised,
        MaleYawn,
    }

    public class AvatarDescription
    {
        private const int DescriptionSize = 32;

        private readonly byte[] _description;

        public AvatarDescription(byte[] data)
        {
            _description = data;
        }

        public byte[] Description
        {
            get { return _description; }
        }

        public bool IsValid
        {
            get { return _description != null && _description.Length == DescriptionSize; }
        }

        public AvatarBodyType BodyType
        {
            get { return IsValid && (_description[0] & 1) == 1 ? AvatarBodyType.Male : AvatarBodyType.Female; }
        }

        public static AvatarDescription CreateRandom()
        {
            return Create(new Random());
        }

        /// <summary>A gamer's avatar: always the same one for the same gamertag.</summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            int seed = 0;
            foreach (char c in gamer.Gamertag)
            {
                seed = seed * 31 + c;
            }
            // Completes before returning, while XNA fetches the avatar from Xbox LIVE. A callback
            // still runs only at the next Guide.Update.
            return GamerAsyncResult.Completed(Create(new Random(seed)), callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((GamerAsyncResult)result).End();
        }

        private static AvatarDescription Create(Random random)
        {
            byte[] data = new byte[DescriptionSize];
            random.NextBytes(data);
            return new AvatarDescription(data);
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        private static readonly ReadOnlyCollection<Matrix> _bindPose;
        private static readonly ReadOnlyCollection<int> _parentBones;

        private readonly AvatarDescription _description;

        #region Stand-in Skeleton

        // Bones 0..21: parent, then translation from the parent.
        private static readonly float[] NamedBones =
        {
            -1, 0, 0, 0,
            0, 0, 0.95f, 0,
            1, 0, -0.05f, 0,
            1, 0, 0.1f, 0,
            2, 0.1f, -0.05f, 0,
            2, -0.1f, -0.05f, 0,
            4, 0, -0.42f, 0,
            5, 0, -0.42f, 0,
            6, 0, -0.4f, 0,
            7, 0, -0.4f, 0,
            8, 0, -0.03f, -0.12f,
            9, 0, -0.03f, -0.12f,
            3, 0, 0.2f, 0,
            12, 0, 0.15f, 0,
            13, 0, 0.12f, 0,
            14, 0, 0.1f, 0,
            13, 0.18f, 0.08f, 0,
            13, -0.18f, 0.08f, 0,
            16, 0.02f, -0.27f, 0,
            17, -0.02f, -0.27f, 0,
            18, 0, -0.25f, 0,
            19, 0, -0.25f, 0,
        };

        static AvatarRenderer()
        {
            Matrix[] bindPose = new Matrix[BoneCount];
            int[] parents = new int[BoneCount];
            for (int i = 0; i < 22; i++)
            {
                parents[i] = (int)NamedBones[4 * i];
                bindPose[i] = Matrix.CreateTranslation(NamedBones[4 * i + 1], NamedBones[4 * i + 2], NamedBones[4 * i + 3]);
            }

            // Three joints on each of five fingers: the left hand hangs from bone 20, the right from bone 21.
            for (int hand = 0; hand < 2; hand++)
            {
                float side = hand == 0 ? 1 : -1;
                for (int finger = 0; finger < 5; finger++)
                {
                    for (int joint = 0; joint < 3; joint++)
                    {
                        int i = 22 + 15 * hand + 3 * finger + joint;
                        parents[i] = joint == 0 ? (int)AvatarBone.LeftWrist + hand : i - 1;
                        bindPose[i] = joint == 0
                            ? Matrix.CreateTranslation(side * 0.02f * (finger - 2), -0.08f, 0)
                            : Matrix.CreateTranslation(0, -0.03f, 0);
                    }
                }
            }

            // Face bones on the head.
            for (int i = 52; i < BoneCount; i++)
            {
                parents[i] = (int)AvatarBone.Head;
                bindPose[i] = Matrix.CreateTranslation(0, 0.005f * (i - 52), -0.09f);
            }

            _bindPose = new ReadOnlyCollection<Matrix>(bindPose);
            _parentBones = new ReadOnlyCollection<int>(parents);
        }

        #endregion

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
            _description = avatarDescription;
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 LightDirection { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public AvatarRendererState State
        {
            // Ready as soon as the description is valid and Unavailable otherwise, with no Loading
            // phase. In XNA the renderer loads the avatar asynchronously and reports Loading
            // first.
            get { return _description.IsValid ? AvatarRendererState.Ready : AvatarRendererState.Unavailable; }
        }

        public ReadOnlyCollection<Matrix> BindPose
        {
            // Every renderer returns the same static skeleton whatever its description, whereas
            // XNA gives each avatar's own bind pose.
            get { return _bindPose; }
        }

        public ReadOnlyCollection<int> ParentBones
        {
            get { return _parentBones; }
        }

        internal static ReadOnlyCollection<Matrix> StandInBindPose
        {
            get { return _bindPose; }
        }

        /// <summary>
        /// Draws nothing and ignores both the bones and the expression, while XNA renders the
        /// avatar with them.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A stock animation of the stand-in: the bind pose with the head turning gently from side to side.</summary>
    public class AvatarAnimation
    {
        private const float HeadTurn = 0.2f;

        private readonly TimeSpan _length;
        private readonly Matrix[] _boneTransforms;
        private readonly ReadOnlyCollection<Matrix> _readOnlyTransforms;
        private TimeSpan _position;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            // The stub's own lengths cycle through 2, 3 and 4 seconds by preset number: Wave (15)
            // gives 15 % 3 = 0, so 2 s, and Clap (14) gives 4 s. XNA takes the length from the
            // animation's data.
            _length = TimeSpan.FromSeconds(2 + (int)animationPreset % 3);
            _boneTransforms = new Matrix[AvatarRenderer.BoneCount];
            AvatarRenderer.StandInBindPose.CopyTo(_boneTransforms, 0);
            _readOnlyTransforms = new ReadOnlyCollection<Matrix>(_boneTransforms);
        }

        public TimeSpan Length
        {
            get { return _length; }
        }

        public TimeSpan CurrentPosition
        {
            get { return _position; }
            set
            {
                _position = value;
                int head = (int)AvatarBone.Head;
                // One full sine period per Length. At a quarter of Length the head is turned 0.2
                // rad, at half it faces straight again, and at three quarters it is turned -0.2
                // rad. Every other bone keeps its bind pose.
                float angle = HeadTurn * (float)Math.Sin(MathHelper.TwoPi * _position.Ticks / _length.Ticks);
                _boneTransforms[head] = Matrix.CreateRotationY(angle) * AvatarRenderer.StandInBindPose[head];
            }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return _readOnlyTransforms; }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = _position + elapsedAnimationTime;
            if (loop)
            {
                position = TimeSpan.FromTicks(position.Ticks % _length.Ticks);
            }
            else if (position > _length)
            {
                position = _length;
            }
            CurrentPosition = position;
        }
    }
}
