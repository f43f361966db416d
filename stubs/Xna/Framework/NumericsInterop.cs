// Stand-in for the XNA Framework 3.1 math (Windows / Xbox 360 only), written for this project from its callers.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// XNA and System.Numerics share layout and conventions (row vectors, right-handed), so values pass unchanged.
    /// </summary>
    internal static class NumericsInterop
    {
        internal static System.Numerics.Vector3 ToNumerics(this Vector3 value)
        {
            return new System.Numerics.Vector3(value.X, value.Y, value.Z);
        }

        internal static Vector3 ToXna(this System.Numerics.Vector3 value)
        {
            return new Vector3(value.X, value.Y, value.Z);
        }

        internal static System.Numerics.Quaternion ToNumerics(this Quaternion value)
        {
            return new System.Numerics.Quaternion(value.X, value.Y, value.Z, value.W);
        }

        internal static Quaternion ToXna(this System.Numerics.Quaternion value)
        {
            return new Quaternion(value.X, value.Y, value.Z, value.W);
        }

        internal static System.Numerics.Matrix4x4 ToNumerics(this Matrix value)
        {
            return Unsafe.As<Matrix, System.Numerics.Matrix4x4>(ref value);
        }

        internal static Matrix ToXna(this System.Numerics.Matrix4x4 value)
        {
            return Unsafe.As<System.Numerics.Matrix4x4, Matrix>(ref value);
        }
    }
}
