// Stand-in for the XNA Framework 3.1 math (Windows / Xbox 360 only), written for this project from its callers.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(float value)
        {
            X = value;
            Y = value;
            Z = value;
        }

        #region Static Properties
        public static Vector3 Zero { get { return new Vector3(0f); } }
        public static Vector3 One { get { return new Vector3(1f); } }
        public static Vector3 UnitX { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 UnitY { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 Down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 Forward { get { return new Vector3(0f, 0f, -1f); } }
        #endregion

        #region Methods
        public float Length()
        {
            return (float)Math.Sqrt(LengthSquared());
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public void Normalize()
        {
            float inverse = 1f / Length();
            X *= inverse;
            Y *= inverse;
            Z *= inverse;
        }

        public static float Dot(Vector3 vector1, Vector3 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        public static float Distance(Vector3 value1, Vector3 value2)
        {
            return (value1 - value2).Length();
        }

        public static float DistanceSquared(Vector3 value1, Vector3 value2)
        {
            return (value1 - value2).LengthSquared();
        }

        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return System.Numerics.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics()).ToXna();
        }

        public static Vector3 Transform(Vector3 value, Quaternion rotation)
        {
            return System.Numerics.Vector3.Transform(value.ToNumerics(), rotation.ToNumerics()).ToXna();
        }

        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
        {
            return System.Numerics.Vector3.TransformNormal(normal.ToNumerics(), matrix.ToNumerics()).ToXna();
        }

        public static Vector3 Reflect(Vector3 vector, Vector3 normal)
        {
            return vector - normal * (2f * Dot(vector, normal));
        }
        #endregion

        #region Operators
        public static Vector3 operator +(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        public static Vector3 operator -(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static Vector3 operator -(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        public static Vector3 operator *(Vector3 value, float scaleFactor)
        {
            return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
        }

        public static Vector3 operator /(Vector3 value, float divider)
        {
            return value * (1f / divider);
        }

        public static bool operator ==(Vector3 value1, Vector3 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;
        }

        public static bool operator !=(Vector3 value1, Vector3 value2)
        {
            return !(value1 == value2);
        }
        #endregion

        #region Object
        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }
        #endregion
    }
}
