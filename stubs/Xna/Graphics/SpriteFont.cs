// Stand-in for the XNA Framework 3.1 graphics (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Metrics from the font description: every character advances the same width.
    /// </summary>
    public class SpriteFont
    {
        private readonly float _advance;

        internal SpriteFont(float size, float spacing)
        {
            LineSpacing = (int)Math.Ceiling(size * 4f / 3f);
            Spacing = spacing;
            _advance = size * 2f / 3f;
        }

        public int LineSpacing { get; private set; }
        public float Spacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            if (text.Length == 0)
            {
                return Vector2.Zero;
            }
            string[] lines = text.Replace("\r", "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * (_advance + Spacing), lines.Length * LineSpacing);
        }

        public Vector2 MeasureString(StringBuilder text)
        {
            return MeasureString(text.ToString());
        }
    }
}
