/*
 * Waiting screen that draws a centred "Connecting, Please Wait." message, pulsing in colour
 * between red and white, plus a cancel prompt image near the bottom of the title-safe area.
 * OnUpdate moves a timer up and down between zero and half a second, and OnDraw turns that timer
 * into the colour mix, so the pulse advances only while updates run.
 */
using System;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    public class JoinScreen : Screen
    {
        private Texture2D cancelImage;

        TimeSpan rampTime = TimeSpan.FromSeconds(0.5);
        bool direction = true;
        TimeSpan current = TimeSpan.Zero;
        
        public JoinScreen()
            : base(true, false)
        {
            cancelImage = AvatarPaintballGame.Instance.Content.Load<Texture2D>("PressXtoCancel");
        }

        protected override void OnUpdate(DRANOVANGame game, Microsoft.Xna.Framework.GameTime gameTime)
        {

            // Ping-pong timer: it counts up to rampTime, clamps, then counts down to zero and
            // reverses, so one full cycle takes one second.
            if (direction)
            {
                current += gameTime.ElapsedGameTime;
                if (current >= rampTime)
                {
                    current = rampTime;
                    direction = !direction;
                }
            }
            else
            {
                current -= gameTime.ElapsedGameTime;
                if (current <= TimeSpan.Zero)
                {
                    current = TimeSpan.Zero;
                    direction = !direction;
                }
            }

            base.OnUpdate(game, gameTime);
        }


        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Microsoft.Xna.Framework.Rectangle titleSafeArea = viewport.TitleSafeArea;


            SpriteFont font = AvatarPaintballGame.Instance._gameFont;

            string text = "Connecting, Please Wait.";
            Vector2 size = font.MeasureString(text);


            spriteBatch.Begin();
            

            // The mix runs from 0 to 1; e.g. a current of 0.25 s gives 0.5, a colour halfway
            // between red and white.
            float mix = (float)(current.TotalSeconds / rampTime.TotalSeconds);
            Color tcolor = Color.Lerp(Color.Red, Color.White, mix);

            DrawingTools.DrawOutlinedText(spriteBatch, font, text, new Vector2(titleSafeArea.Center.X - size.X / 2f, titleSafeArea.Center.Y - (size.Y/2f)), tcolor, Color.Black, 2);


            // Scales the image against a 1080-pixel-tall screen. At 720 pixels high the factor is
            // 0.667, so a 300-pixel-wide image draws 200 pixels wide, centred, with its bottom
            // edge 10 pixels above the safe-area bottom.
            float cscaling = (viewport.Height / 1080f);
            int ciwidth = (int)(cancelImage.Width * cscaling);
            int ciheight = (int)(cancelImage.Height * cscaling);
            Rectangle cancelImageRect = new Rectangle(titleSafeArea.Center.X - (ciwidth / 2), (titleSafeArea.Bottom - (ciheight + 10)), ciwidth, ciheight);


                spriteBatch.Draw(this.cancelImage, cancelImageRect, Color.White);


            spriteBatch.End();


            base.OnDraw(device, spriteBatch, gameTime);
        }

    }
}
