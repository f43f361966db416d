// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color
    {
        /// <summary>
        /// The stub's own lookup behind Name. TransparentBlack and Black differ only in alpha, so
        /// both fit as keys. Adding a colour equal in all four channels to one already listed would
        /// make the type initializer throw on the duplicate key.
        /// </summary>
        private static readonly Dictionary<Color, string> Names = new Dictionary<Color, string>
        {
            { TransparentBlack, "TransparentBlack" }, { White, "White" }, { Black, "Black" }, { Red, "Red" },
            { Orange, "Orange" }, { Gray, "Gray" }, { Magenta, "Magenta" }, { Blue, "Blue" }, { Yellow, "Yellow" },
            { Lime, "Lime" }, { Cyan, "Cyan" }, { Purple, "Purple" }, { HotPink, "HotPink" },
            { YellowGreen, "YellowGreen" }, { Olive, "Olive" }, { OrangeRed, "OrangeRed" }, { SeaGreen, "SeaGreen" },
            { Gold, "Gold" }, { CornflowerBlue, "CornflowerBlue" }
        };

        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
            : this()
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(Vector4 vector)
            : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W))
        {
        }

        #region Properties
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }
        #endregion

        #region Named Colors
        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Magenta { get { return new Color(255, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color HotPink { get { return new Color(255, 105, 180); } }
        public static Color YellowGreen { get { return new Color(154, 205, 50); } }
        public static Color Olive { get { return new Color(128, 128, 0); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color SeaGreen { get { return new Color(46, 139, 87); } }
        public static Color Gold { get { return new Color(255, 215, 0); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        #endregion

        #region Methods
        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(ToVector3(), A / 255f);
        }

        public static Color Lerp(Color value1, Color value2, float amount)
        {
            return new Color(Vector4.Lerp(value1.ToVector4(), value2.ToVector4(), MathHelper.Clamp(amount, 0f, 1f)));
        }

        /// <summary>
        /// The colour's name when it is a named colour, else #RRGGBBAA.
        /// </summary>
        internal string Name
        {
            get
            {
                string name;
                if (Names.TryGetValue(this, out name))
                {
                    return name;
                }
                // Any other colour is spelled out in hex with alpha last: new Color(1, 2, 3) gives
                // "#010203FF".
                return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", R, G, B, A);
            }
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f);
        }
        #endregion

        #region Operators
        public static bool operator ==(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return (R << 24) | (G << 16) | (B << 8) | A;
        }
        #endregion
    }
}
