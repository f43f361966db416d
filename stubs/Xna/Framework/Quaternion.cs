// Stand-in for the XNA Framework 3.1 math (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion Identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        #region Methods
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return System.Numerics.Quaternion.CreateFromAxisAngle(axis.ToNumerics(), angle).ToXna();
        }

        public void Normalize()
        {
            this = Normalize(this);
        }

        public static Quaternion Normalize(Quaternion quaternion)
        {
            return System.Numerics.Quaternion.Normalize(quaternion.ToNumerics()).ToXna();
        }
        #endregion

        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2)
        {
            return (quaternion1.ToNumerics() * quaternion2.ToNumerics()).ToXna();
        }
    }
}
