// Stand-in for the XNA Framework 3.1 math (Windows / Xbox 360 only), written for this project from its callers.
using System;
using Matrix4x4 = System.Numerics.Matrix4x4;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Row-vector, right-handed 4x4 matrix; its only instance fields are M11..M44, in this order.
    /// </summary>
    [Serializable]
    public struct Matrix
    {
        public float M11;
        public float M12;
        public float M13;
        public float M14;
        public float M21;
        public float M22;
        public float M23;
        public float M24;
        public float M31;
        public float M32;
        public float M33;
        public float M34;
        public float M41;
        public float M42;
        public float M43;
        public float M44;

        public static Matrix Identity { get { return Matrix4x4.Identity.ToXna(); } }

        #region Properties
        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
        }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
        }

        public Vector3 Backward
        {
            get { return new Vector3(M31, M32, M33); }
        }

        public Vector3 Forward
        {
            get { return -Backward; }
        }
        #endregion

        #region Creation
        public static Matrix CreateTranslation(Vector3 position)
        {
            return Matrix4x4.CreateTranslation(position.ToNumerics()).ToXna();
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            return Matrix4x4.CreateTranslation(xPosition, yPosition, zPosition).ToXna();
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return Matrix4x4.CreateScale(scales.ToNumerics()).ToXna();
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            return Matrix4x4.CreateFromQuaternion(quaternion.ToNumerics()).ToXna();
        }

        public static Matrix CreateRotationX(float radians)
        {
            return Matrix4x4.CreateRotationX(radians).ToXna();
        }

        public static Matrix CreateRotationY(float radians)
        {
            return Matrix4x4.CreateRotationY(radians).ToXna();
        }

        public static Matrix CreateWorld(Vector3 position, Vector3 forward, Vector3 up)
        {
            return Matrix4x4.CreateWorld(position.ToNumerics(), forward.ToNumerics(), up.ToNumerics()).ToXna();
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()).ToXna();
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance).ToXna();
        }
        #endregion

        #region Methods
        public static Matrix Invert(Matrix matrix)
        {
            Matrix4x4 result;
            Matrix4x4.Invert(matrix.ToNumerics(), out result);
            return result.ToXna();
        }

        public static Matrix Multiply(Matrix matrix1, Matrix matrix2)
        {
            return (matrix1.ToNumerics() * matrix2.ToNumerics()).ToXna();
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            System.Numerics.Vector3 s;
            System.Numerics.Quaternion r;
            System.Numerics.Vector3 t;
            bool result = Matrix4x4.Decompose(this.ToNumerics(), out s, out r, out t);
            scale = s.ToXna();
            rotation = r.ToXna();
            translation = t.ToXna();
            return result;
        }
        #endregion

        #region Operators
        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return Multiply(matrix1, matrix2);
        }

        public static bool operator ==(Matrix matrix1, Matrix matrix2)
        {
            return matrix1.ToNumerics() == matrix2.ToNumerics();
        }

        public static bool operator !=(Matrix matrix1, Matrix matrix2)
        {
            return !(matrix1 == matrix2);
        }
        #endregion

        #region Object
        public override bool Equals(object obj)
        {
            return obj is Matrix && this == (Matrix)obj;
        }

        public override int GetHashCode()
        {
            return this.ToNumerics().GetHashCode();
        }
        #endregion
    }
}
