/*
 * Keeps a list of lines that GameConsole feeds through AddLine. On each draw it stamps new lines
 * with the current game time, drops those shown longer than ShowTime, trims the oldest so the rest
 * fit Size.Y, and draws the remainder top-down from Location.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing.UI.Controls
{
    /// <summary>
    /// Shows the most recent GameConsole lines for a few seconds each.
    /// </summary>
    public class ConsoleControl : Control
    {
        #region Definitions

        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(5);

        private class Line
        {
            public string Text;
            /// <summary>
            /// Null until the first draw after the line was added, so a line's five seconds start
            /// when it is first drawn, not when it is written.
            /// </summary>
            public TimeSpan? Shown;
        }

        #endregion

        #region Fields

        private readonly SpriteFont _font;
        private readonly List<Line> _lines = new List<Line>();

        #endregion

        #region Constructor

        public ConsoleControl(SpriteFont font)
        {
            _font = font;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes this control the one GameConsole.WriteLine writes to.
        /// </summary>
        public void GrabConsole()
        {
            GameConsole.Output = this;
        }

        internal void AddLine(string text)
        {
            _lines.Add(new Line { Text = text });
        }

        #endregion

        #region Control Overrides

        public override void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, bool selected)
        {
            TimeSpan now = gameTime.TotalGameTime;
            foreach (Line line in _lines)
            {
                if (!line.Shown.HasValue)
                {
                    line.Shown = now;
                }
            }
            _lines.RemoveAll(line => now - line.Shown.Value > ShowTime);

            // The number of lines that fit the height, never fewer than one: Size.Y 100 with
            // LineSpacing 24 gives 4, and a zero Size still keeps the newest line.
            int maxLines = Math.Max(1, (int)(Size.Y / _font.LineSpacing));
            if (_lines.Count > maxLines)
            {
                // Removes from the front, so the newest lines stay.
                _lines.RemoveRange(0, _lines.Count - maxLines);
            }

            if (_lines.Count == 0)
            {
                return;
            }

            spriteBatch.Begin();
            Vector2 position = Location;
            foreach (Line line in _lines)
            {
                DrawingTools.DrawOutlinedText(spriteBatch, _font, line.Text, position, Color.White, Color.Black, 1);
                position.Y += _font.LineSpacing;
            }
            spriteBatch.End();
        }

        #endregion
    }
}
