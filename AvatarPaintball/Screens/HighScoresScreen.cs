/*
 * Shows a leaderboard. The constructor picks a 1080 or 720 font by back-buffer height, and any
 * button press closes the screen. Each draw lays out centred Rank, Player and Score columns and
 * lists up to 16 entries from the game's high-score table, with the signed-in player's rows in
 * red. It also pins that player's current total to the bottom of the title-safe area.
 */
using System;
using System.Linq;
using System.Text;
using DRANOVAN;
using DRANOVAN.XNA;
using DRANOVAN.XNA.Input;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    public class HighScoresScreen : Screen
    {
        #region Private Fields
        private AvatarPaintballGame _game;
        private SpriteFont _UIFont;

        StringBuilder _builder = new StringBuilder();
        #endregion

        #region Constructor
        public HighScoresScreen(AvatarPaintballGame game) : base(true, false)
        {
            _game = game;
            // Only a back buffer exactly 1080 pixels high gets the 1080 font; every other height
            // uses the 720 set.
            if (game.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _UIFont = game.Content.Load<SpriteFont>(@"Fonts\1080\Font1");
            }
            else
            {
                _UIFont = game.Content.Load<SpriteFont>(@"Fonts\720\Font1");
            }
        }
        #endregion

        #region Screen Overrides

        protected override void OnPlayerInput(DRANOVAN.XNA.Input.GameController controller, GameTime gameTime)
        {
            if (controller.ButtonPressed)
            {
                Exit();
            }
            
            base.OnPlayerInput(controller, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport screenSize = device.Viewport;
            Rectangle safeArea = screenSize.TitleSafeArea;

            // Figure out column lengths and sizes.
            float[] widths = new float[3];
            float totalLength = 0;
            // Column widths come from sample text rather than real entries: "Rank ", twenty X's
            // and "999 ", each with a trailing space as a gap. Longer tags or scores are not
            // allowed for.
            totalLength += (widths[0] = _UIFont.MeasureString("Rank ").X);
            totalLength += (widths[1] = _UIFont.MeasureString("XXXXXXXXXXXXXXXXXXXX ").X);
            totalLength += (widths[2] = _UIFont.MeasureString("999 ").X);
            
            //Center Score Board
            float  x = (screenSize.Width - totalLength)/2;
            
            spriteBatch.Begin();

            // x centres the columns over the full viewport width, not the safe area: a 1280-wide
            // viewport with 600 px of columns gives x = 340. Rows start at the safe area's top.
            float y = safeArea.Top;

            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Rank", new Vector2(x, y), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Player", new Vector2(x + widths[0], y), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Score", new Vector2(x + widths[0] + widths[1], y), Color.Orange, Color.Black, 2);
            y += _UIFont.LineSpacing;

            // With an empty table, only the header is drawn, plus the footer when a player is
            // signed in.
            int scoresToShow = Math.Min(16,_game.HighScores.Scores.Count);

            // SignedInGamers returns null for a slot with nobody signed in, and then only the
            // header row is drawn.
            Gamer currentPlayer = Gamer.SignedInGamers[SelectedPlayer];
            if (currentPlayer != null)
            {
                for (int i = 0; i < scoresToShow; i++)
                {
                    PlayerStats stats = _game.HighScores.Scores[i];

                    int rank = i + 1;
                    // Rows are matched by gamertag string, so every entry with the current tag is
                    // highlighted.
                    bool isMe = stats.GamerTag == currentPlayer.Gamertag;
                    //Rank
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont,
                        rank.ToString(), new Vector2(x, y),
                        isMe ? Color.Red : Color.White, Color.Black, 2);
                    //Name
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont,
                        stats.GamerTag, new Vector2(x + widths[0], y),
                        isMe ? Color.Red : Color.White, Color.Black, 2);
                    //Score
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont,
                        stats.TotalPoints.ToString(), new Vector2(x + widths[0] + widths[1], y),
                        isMe ? Color.Red : Color.White, Color.Black, 2);

                    y += _UIFont.LineSpacing;
                }

                
                // The footer moves to one line above the safe area's bottom. It shows "-" as the
                // rank and the live total from the game's player stats, not a table entry.
                y = (float)safeArea.Bottom - _UIFont.LineSpacing;
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont,
                    "-", new Vector2(x, y),
                    Color.Red, Color.Black, 2);
               
                //Name
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont,
                    currentPlayer.Gamertag, new Vector2(x + widths[0], y),
                    Color.Red, Color.Black, 2);
                //Score
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont,
                     _game._player.Stats.TotalPoints.ToString(), new Vector2(x + widths[0] + widths[1], y),
                    Color.Red, Color.Black, 2);
               

            }

            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }
        #endregion
    }
}
