/*
 * A menu entry that draws its text with a two-pixel black outline, in SelectedColor when drawn as
 * selected and in Color otherwise, keeping Size equal to the measured text so a menu can stack and
 * centre it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Drawing.UI.Controls
{
    /// <summary>
    /// A line of text, drawn in SelectedColor while selected.
    /// </summary>
    public class ButtonControl : Control
    {
        #region Fields

        private readonly SpriteFont _font;
        private string _text;

        #endregion

        #region Constructor

        public ButtonControl(string text, SpriteFont font)
        {
            // The font is stored before Text is set because the Text setter measures with it.
            _font = font;
            Text = text;
            Color = Color.White;
            SelectedColor = Color.Red;
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Size follows each text change, so a longer text widens the entry and moves its
                // centred position on the next MenuScreen draw.
                Size = _font.MeasureString(value);
            }
        }

        public Color Color { get; set; }

        public Color SelectedColor { get; set; }

        #endregion

        #region Control Overrides

        public override void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, bool selected)
        {
            spriteBatch.Begin();
            DrawingTools.DrawOutlinedText(spriteBatch, _font, _text, Location, selected ? SelectedColor : Color, Color.Black, 2);
            spriteBatch.End();
        }

        #endregion
    }
}
