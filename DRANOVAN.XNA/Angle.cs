/*
 * Value type for an angle stored as radians, built from degrees or radians. Addition and
 * subtraction do not wrap; only Normalize brings the value into one turn. Normalize changes the
 * struct in place, so calling it on a copy such as a property's result leaves the original
 * unchanged.
 */
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA
{
    /// <summary>
    /// An angle held in radians.
    /// </summary>
    public struct Angle
    {
        /// <summary>
        /// default(Angle) is zero radians.
        /// </summary>
        private float _radians;

        public static Angle FromDegrees(float degrees)
        {
            Angle angle = new Angle();
            angle._radians = MathHelper.ToRadians(degrees);
            return angle;
        }

        public static Angle FromRadians(float radians)
        {
            Angle angle = new Angle();
            angle._radians = radians;
            return angle;
        }

        public float Radians
        {
            get { return _radians; }
        }

        /// <summary>
        /// Wraps the angle into (-Pi, Pi].
        /// </summary>
        public void Normalize()
        {
            _radians = MathHelper.WrapAngle(_radians);
        }

        /// <summary>
        /// The result is not wrapped: 270° plus 180° stays at 450° in radians until Normalize.
        /// </summary>
        public static Angle operator +(Angle a, Angle b)
        {
            return FromRadians(a._radians + b._radians);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return FromRadians(a._radians - b._radians);
        }
    }
}
