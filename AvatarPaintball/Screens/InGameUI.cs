/*
 * Runs the in-game heads-up display for a paintball round. It shows score, ammo, the round timer,
 * two timed banner messages, a purchase prompt and a sorted score list, and between rounds a
 * weapon picker with a spinning 3D gun preview. OnPlayerInput cycles the previewed gun while
 * ChooseGunMode is on. OnUpdate counts down the message timers and spins the preview; when the
 * game state becomes PlayingState it applies the previewed gun to the local player, if that gun is
 * unlocked, and broadcasts the change. OnDraw picks what to show from the current game state, and
 * during ReviewState it also decides ChooseGunMode. Number text comes from string tables built
 * once, so per-frame drawing reuses the same strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework.Input;
using DRANOVAN.XNA;
using DRANOVAN.XNA.Drawing.UI.Controls;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    public class InGameUI : Screen
    {
        /// <summary>
        /// Created and grabbed in the constructor, then drawn at the start of OnDraw before
        /// spriteBatch.Begin, so it is drawn outside the batch that OnDraw opens.
        /// </summary>
        ConsoleControl console;
        SpriteFont _UIFont;
        SpriteFont _smallFont;
        AvatarPaintballGame _game;
        /// <summary>
        /// Starts true, so the picker is active when the screen first appears. OnUpdate clears it
        /// once PlayingState begins, and OnDraw rewrites it every frame during ReviewState.
        /// </summary>
        public bool ChooseGunMode = true;
        /// <summary>
        /// Read only by OnDraw during PlayingState, where it replaces the whole normal HUD with the
        /// score list.
        /// </summary>
        public bool ShowScores;
        /// <summary>
        /// Countdown in game time. While it is above zero, OnDraw shows the purchase sign in trial
        /// mode and otherwise keeps the first banner message cleared.
        /// </summary>
        TimeSpan _showBuy = TimeSpan.Zero;
        /// <summary>
        /// Each message pairs with a countdown. The first draws one UI-font line below the top of
        /// the title safe area, the second two lines below, and each only while its timer is above
        /// zero.
        /// </summary>
        TimeSpan _onScreenMessageTime = TimeSpan.Zero;
        string _onScreenMessage = "";
        TimeSpan _onScreenMessageTime2 = TimeSpan.Zero;
        string _onScreenMessage2 = "";
        
        Texture2D _chooseGunTitle;
        Texture2D _purchaseSign;
        Texture2D _arrow;
	    Texture2D _lockedImage;
        /// <summary>
        /// Holds only _selectedGun, seen through _gunCamera, and is rendered by DrawGunSelect.
        /// </summary>
        Scene _gunScene = new Scene();
        PerspectiveCamera _gunCamera = new PerspectiveCamera();
        /// <summary>
        /// A preview gun built with a null argument in the constructor. Its GunType is what
        /// OnUpdate copies onto the local player's own gun.
        /// </summary>
        private Gun _selectedGun;

        /// <summary>
        /// Shared by every text line built in the draw methods. Each use first sets Length to 0, so
        /// no text from an earlier use carries over.
        /// </summary>
        private StringBuilder _builder = new StringBuilder();
        /// <summary>
        /// Replaces any current first message and restarts its 5-second timer; messages are not
        /// queued.
        /// </summary>
        public void ShowScreenMessage(string message)
	    {
		    _onScreenMessage = message;
		    _onScreenMessageTime = TimeSpan.FromSeconds(5);
	    }
        public void ShowScreenMessage2(string message)
        {
            _onScreenMessage2 = message;
            _onScreenMessageTime2 = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Only arms the timer. What happens while it runs depends on trial mode at draw time.
        /// </summary>
        public void ShowBuyMessage()
        {
            _showBuy = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Filled once in the static constructor. _numberStrings holds "0" through "999" and
        /// _numberStrings00 holds "00" through "59" for minutes and seconds.
        /// </summary>
        static String[] _numberStrings;
        static String[] _numberStrings00;
        static Texture2D _controlsScreen;
        /// <summary>
        /// Loads the controls texture through AvatarPaintballGame.Instance.Content, so that
        /// instance and its content manager must exist before this type is first touched.
        /// </summary>
        static InGameUI()
        {
            _controlsScreen = AvatarPaintballGame.Instance.Content.Load<Texture2D>("Controls");
            _numberStrings = new String[1000];
            _numberStrings00 = new string[60];
            for (int idx = 0; idx < _numberStrings.Length; ++idx)
            {
                _numberStrings[idx] = idx.ToString();
            }
            for (int idx = 0; idx < _numberStrings00.Length; ++idx)
            {
                _numberStrings00[idx] = idx.ToString("00");
            }
        }
        /// <summary>
        /// For 0 to 999 this returns the cached string, so 42 always yields the same "42" instance.
        /// Negative values or values of 1000 and up format a new string.
        /// </summary>
        public static string ToString(int value)
        {
            if(value >= 0 && value < _numberStrings.Length)
            {
                return _numberStrings[value];
            }
            return value.ToString();
        }
        /// <summary>
        /// Zero-padded two digits: 7 gives the cached "07". Values outside 0 to 59 format a new
        /// string, so 75 gives "75" and 123 gives "123".
        /// </summary>
        public static string ToString00(int value)
        {
            if(value >= 0 && value < _numberStrings00.Length)
            {
                return _numberStrings00[value];
            }
            return value.ToString("00");
        }

        /// <summary>
        /// The console sits at the top-left of the title safe area and is sized 30% by 25% of the
        /// back buffer, so a 1280x720 buffer gives a 384x180 console.
        /// </summary>
        public InGameUI(AvatarPaintballGame game,SpriteFont uifont,SpriteFont consoleFont)
            : base(true,true)
        {
            _game = game;
            Viewport viewport = _game.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            _UIFont = uifont;
            console = new ConsoleControl(consoleFont);
            console.GrabConsole();

            console.Location = new Vector2(titleSafeArea.Left, titleSafeArea.Top);
            console.Size = new Vector2(_game.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.3f, _game.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.25f);

            _chooseGunTitle = game.Content.Load<Texture2D>("ChooseWeapon");
            _purchaseSign = game.Content.Load<Texture2D>("PressYToPurchase");
            _arrow = game.Content.Load<Texture2D>("Arrow");
            _lockedImage = game.Content.Load<Texture2D>("Locked");
 
            // Only an exact back buffer height of 1080 picks the 1080 font set. Any other height,
            // such as 900, uses the 720 set.
            if (game.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _smallFont = game.Content.Load<SpriteFont>(@"Fonts\1080\Font1");
            }
            else
            {
                _smallFont = game.Content.Load<SpriteFont>(@"Fonts\720\Font1");
            }

            _gunScene.ActiveCamera = _gunCamera;
            // The preview starts as the Basic gun, tilted -90 degrees about X, with the camera one
            // unit along +Z.
            _selectedGun = new Gun(null);
            _selectedGun.SetupGun(Gun.GunTypes.Basic);
            _selectedGun.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
            _selectedGun.EnableDefaultLighting();
            _gunScene.Children.Add(_selectedGun);
            _gunCamera.LocalPosition = new Vector3(0, 0, 1);
        }

        protected override void OnPlayerInput(DRANOVAN.XNA.Input.GameController controller, GameTime gameTime)
        {
            // Back saves player data and ends the game whether or not the picker is showing. The
            // rest of this method still runs for this frame.
            if (controller.PressedButtons.Back == ButtonState.Pressed)
            {
                AvatarPaintballGame.Instance.SavePlayerData();
                AvatarPaintballGame.Instance.EndCurrentGame();
            }

            if (ChooseGunMode)
            {
                // In trial mode Y opens the marketplace for the pressing controller. When the
                // previewed gun is full-version-only, X opens it too.
                if (Guide.IsTrialMode)
                {
                    if (controller.PressedButtons.Y == ButtonState.Pressed)
                    {
                        _game.ShowMarketPlace(controller.PlayerIndex);
                    }
                    if (_selectedGun.FullModeOnly)
                    {
                        if (controller.PressedButtons.X == ButtonState.Pressed ||
                            controller.PressedButtons.Y == ButtonState.Pressed)
                        {
                            _game.ShowMarketPlace(controller.PlayerIndex);
                        }
                    }
                }

                // Next gun: D-pad right, right shoulder, or the left stick crossing 0.5 to the
                // right between last and current state, so a held stick advances only once. The
                // order is Basic, Improved, Shotgun, Auto, then back to Basic. Locked guns can
                // still be previewed; the lock is checked when OnUpdate applies the choice.
                if (controller.PressedDPad.Right == ButtonState.Pressed ||
                    (controller.LastState.ThumbSticks.Left.X < 0.5f && controller.CurrentState.ThumbSticks.Left.X > 0.5f) ||
                    controller.PressedButtons.RightShoulder == ButtonState.Pressed)
                {
                    SoundManager.Instance.PlayInstance("Click");
                    switch (_selectedGun.GunType)
                    {
                        case Gun.GunTypes.Basic:
                            _selectedGun.SetupGun(Gun.GunTypes.Improved);
                            break;
                        case Gun.GunTypes.Improved:
                            _selectedGun.SetupGun(Gun.GunTypes.Shotgun);
                            break;
                        case Gun.GunTypes.Shotgun:
                            _selectedGun.SetupGun(Gun.GunTypes.Auto);
                            break;
                        case Gun.GunTypes.Auto:
                            _selectedGun.SetupGun(Gun.GunTypes.Basic);
                            break;
                    }
                }
                // Previous gun: the mirror of the right-hand input, with the stick crossing -0.5
                // leftward. It walks the same cycle in reverse, so Basic wraps to Auto.
                if (controller.PressedDPad.Left == ButtonState.Pressed ||
                    (controller.LastState.ThumbSticks.Left.X > -0.5f && controller.CurrentState.ThumbSticks.Left.X < -0.5f) ||
                    controller.PressedButtons.LeftShoulder == ButtonState.Pressed)
                {
                    SoundManager.Instance.PlayInstance("Click");
                    switch (_selectedGun.GunType)
                    {
                        case Gun.GunTypes.Basic:
                            _selectedGun.SetupGun(Gun.GunTypes.Auto);
                            break;
                        case Gun.GunTypes.Improved:
                            _selectedGun.SetupGun(Gun.GunTypes.Basic);
                            break;
                        case Gun.GunTypes.Shotgun:
                            _selectedGun.SetupGun(Gun.GunTypes.Improved);
                            break;
                        case Gun.GunTypes.Auto:
                            _selectedGun.SetupGun(Gun.GunTypes.Shotgun);
                            break;
                    }
                }
            }

            base.OnPlayerInput(controller, gameTime);
        }
        /// <summary>
        /// Each timer drops by the frame's elapsed time and is clamped at zero, so a test for above
        /// zero elsewhere means the item is visible.
        /// </summary>
        protected override void OnUpdate(DRANOVAN.XNA.Games.DRANOVANGame game, GameTime gameTime)
	    {
		    if(_onScreenMessageTime > TimeSpan.Zero)
		    {
			    _onScreenMessageTime-=gameTime.ElapsedGameTime;
			    if(_onScreenMessageTime < TimeSpan.Zero)
			    {
				    _onScreenMessageTime = TimeSpan.Zero;
			    }
		    }
            if (_onScreenMessageTime2 > TimeSpan.Zero)
            {
                _onScreenMessageTime2 -= gameTime.ElapsedGameTime;
                if (_onScreenMessageTime2 < TimeSpan.Zero)
                {
                    _onScreenMessageTime2 = TimeSpan.Zero;
                }
            }
		    if(_showBuy > TimeSpan.Zero)
		    {
			    _showBuy-=gameTime.ElapsedGameTime;
			    if(_showBuy < TimeSpan.Zero)
			    {
				    _showBuy = TimeSpan.Zero;
			    }
		    }

            if (ChooseGunMode)
            {
                // The flag is cleared before the check, so the choice is applied once per switch
                // into PlayingState. A gun that is full-version-only in trial mode, or whose
                // PointMin exceeds TotalPoints without UnlockAll, is not applied and the player
                // keeps the current gun. For example, PointMin 500 with 320 points and UnlockAll
                // false leaves the gun unchanged.
                if (_game.CurrentGameState is PlayingState)
                {
                    ChooseGunMode = false;
                    if ((_selectedGun.FullModeOnly && Guide.IsTrialMode) ||
                        (_selectedGun.PointMin > _game._player.Stats.TotalPoints &&
                        !_game._player.Stats.UnlockAll))
                    {
                        //You can't buy this... weapon.
                    }
                    else
                    {
                        // The player's Gamer must be a LocalNetworkGamer here, or the cast throws
                        // InvalidCastException. The change is sent to the session before the local
                        // gun is set up.
                        GunChangeMessage.Send((LocalNetworkGamer)_game._player.Gamer, _selectedGun.GunType);
                        _game._player.Gun.SetupGun(_selectedGun.GunType);
                    }
                }
                else
                {
                    // While picking outside PlayingState, input is accepted and the preview turns
                    // about Y at 3 radians per second. A 1/60 s frame turns it 0.05 rad.
                    // Normalizing stops float error from building up in the repeated products.
                    AcceptInput = true;
                    Quaternion q = _selectedGun.LocalRotation;
                    q = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)gameTime.ElapsedGameTime.TotalSeconds * 3) * q;
                    q.Normalize();
                    _selectedGun.LocalRotation = q;
                }
            }
            else
            {
                // Input is accepted only while picking outside PlayingState, and every update
                // reassigns AcceptInput.
                AcceptInput = false;
            }

		    base.OnUpdate (game, gameTime);
		
	    }

        /// <summary>
        /// The texture width scales with viewport height over 1080, and its height stretches to the
        /// title safe area. For example, a 1200-wide image on a 1280x720 view gives scale 0.667,
        /// width 800 and left edge 240.
        /// </summary>
        void DrawControlsHelp(SpriteBatch spriteBatch, Viewport viewport)
        {
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            float scale = viewport.Height / 1080.0f;
            int w = (int)(_controlsScreen.Width * scale);
            spriteBatch.Draw(_controlsScreen,
                new Rectangle( (viewport.Width-w) / 2, titleSafeArea.Top, w, titleSafeArea.Height), Color.White);
        }

        /// <summary>
        /// The 3D preview is drawn first. The sprites here are queued in OnDraw's default deferred
        /// batch, which draws them at End, on top of the preview.
        /// </summary>
        void DrawGunSelect(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, Viewport viewport)
        {
            Rectangle titleSafeArea = viewport.TitleSafeArea;
		    float scale = viewport.Height / 1080.0f;
            Vector2 screenCenter = new Vector2(viewport.Width/2,viewport.Height/2);

            _gunScene.Draw(device,
                gameTime);
            int w = (int)(scale*_chooseGunTitle.Width);
            int h = (int)(scale * _chooseGunTitle.Height);
            spriteBatch.Draw(_chooseGunTitle,
                new Rectangle((viewport.Width-w) / 2, titleSafeArea.Top,w,h),
                Color.White);
            _builder.Length=0; 
            // The total points line sits directly under the title image, centred horizontally.
            _builder.Append("Your Total Points: ").Append(ToString(_game._player.Stats.TotalPoints));
            string name = _selectedGun.Name;
		    Vector2 size = _UIFont.MeasureString(_builder);
		    float nameY = titleSafeArea.Top+h;
            DrawingTools.DrawOutlinedText(spriteBatch,_UIFont,_builder,
			    new Vector2((viewport.Width-size.X)/2,nameY),Color.Orange,Color.Black,2);

            name = _selectedGun.Name;
		    size = _UIFont.MeasureString(name);
		    // The gun name goes three UI-font lines below the bottom of the title.
		    nameY = titleSafeArea.Top + h + (_UIFont.LineSpacing * 3);
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, name,
			    new Vector2((viewport.Width-size.X)/2,nameY),Color.White,Color.Black,2);
            bool lockedWeapon = false;

            // The status line sits 350 reference pixels lower, scaled by height: at 720 that is
            // 350 x 0.667, about 233 px.
            nameY += (int)(350*scale);
            // The trial check takes precedence over the points check. Both match the conditions
            // OnUpdate uses, so a gun drawn as locked is exactly one that will not be applied.
            if (Guide.IsTrialMode && _selectedGun.FullModeOnly)
            {
			    name = "Full Version Only";
			    size = _UIFont.MeasureString(name);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, name,
				    new Vector2((viewport.Width-size.X)/2,nameY),Color.Red,Color.Black,2);
                lockedWeapon = true;
            }
            else if (_game._player.Stats.TotalPoints < _selectedGun.PointMin &&
                    _game._player.Stats.UnlockAll == false)
            {
                name = "Requires "+_selectedGun.PointMin.ToString()+" Points";
			    size = _UIFont.MeasureString(name);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, name,
				    new Vector2((viewport.Width-size.X)/2,nameY),Color.Red,Color.Black,2);
                lockedWeapon = true;
            }
            if (lockedWeapon)
            {
                // The lock image is centred on the screen, rotated 45 degrees, tinted red and
                // scaled to 1.25 times the height scale.
                spriteBatch.Draw(_lockedImage, screenCenter, 
                    null, Color.Red, MathHelper.PiOver4, new Vector2(_lockedImage.Width / 2, _lockedImage.Height / 2),
                    new Vector2(scale * 1.25f, scale * 1.25f), SpriteEffects.None, 0.0f);
                
            }
            // The stat text depends on the gun type; any other type leaves the four strings empty.
            string accuracy = "";
            string speed = "";
            string rate = "";
            string special = "";
		    switch(_selectedGun.GunType)
		    {
			    case Gun.GunTypes.Basic:
				    accuracy = "Accuracy: Low";
				    speed = "Speed: Slow";
				    rate = "Fire Rate: Slow";
				    special = "Special: Double Points";
				    break;
			    case Gun.GunTypes.Improved:
				    accuracy = "Accuracy: High";
				    speed = "Speed: High";
				    rate = "Fire Rate: Fast";
				    special = "Special: None";
				    break;
			    case Gun.GunTypes.Shotgun:
				    accuracy = "Accuracy: Very Low";
				    speed = "Speed: Very Slow";
				    rate = "Fire Rate: Very Slow";
				    special = "Special: Burst First";
				    break;
			    case Gun.GunTypes.Auto:
				    accuracy = "Accuracy: Low";
				    speed = "Speed: Very High";
				    rate = "Fire Rate: Very High";
				    special = "Special: Full Auto";
				    break;
		    }
		    // In the two-column stat grid, the left column starts at centre minus (longest +
		    // padding), so the wider of accuracy and speed ends padding pixels left of centre. The
		    // right column starts padding pixels right of centre. Padding is 40 px at 1080 and 26
		    // px at 720.
		    nameY += _UIFont.LineSpacing+_smallFont.LineSpacing/2;
		    Vector2 s1 = _smallFont.MeasureString(accuracy);
		    Vector2 s2 = _smallFont.MeasureString(speed);
		    float longest = Math.Max(s1.X,s2.X);
		    int padding = (int)(scale*40);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, accuracy,
			    new Vector2(screenCenter.X-(longest+padding),nameY),Color.White,Color.Black,2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, speed,
			    new Vector2(screenCenter.X-(longest+padding),nameY+_smallFont.LineSpacing),Color.White,Color.Black,2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, rate,
			    new Vector2(screenCenter.X+padding,nameY),Color.White,Color.Black,2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, special,
			    new Vector2(screenCenter.X+padding,nameY+_smallFont.LineSpacing),Color.White,Color.Black,2);

            // Both arrows are vertically centred, one at the safe area's right edge and a
            // horizontally flipped one at its left edge.
            w = (int)(scale * _arrow.Width);
            h = (int)(scale * _arrow.Height);
            spriteBatch.Draw(_arrow, new Rectangle(titleSafeArea.Right-w,(viewport.Height-h)/2,w,h),Color.White);
            spriteBatch.Draw(_arrow, new Rectangle(titleSafeArea.Left,(viewport.Height - h) / 2, w, h),
				    null,Color.White,0,new Vector2(),SpriteEffects.FlipHorizontally,0);
		    if (Guide.IsTrialMode)
            {
			    w = (int)(scale*_purchaseSign.Width);
			    h = (int)(scale*_purchaseSign.Height);
                // The sign's bottom sits one UI-font line above the bottom of the safe area.
                spriteBatch.Draw(_purchaseSign, new Rectangle((viewport.Width-w) / 2,(titleSafeArea.Bottom-(_UIFont.LineSpacing+h)),w,h),Color.White);
		    }
        }

        void DrawScoreList(SpriteBatch spriteBatch, Viewport viewport)
        {
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            // The player count, as "Players current/max", is drawn in the lower-right corner of
            // the safe area.
            int numPlayers = _game.CurrentNetworkSession.AllGamers.Count;
            int maxPlayers = _game.CurrentNetworkSession.MaxGamers;
            _builder.Length = 0;
            _builder.Append("Players ").Append(ToString(numPlayers)).Append("/").Append(ToString(maxPlayers));
            Vector2 size = _smallFont.MeasureString(_builder);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, _builder,
                    new Vector2(titleSafeArea.Right - size.X,titleSafeArea.Bottom - size.Y),Color.White,Color.Black,2);

            // Column widths come from fixed sample strings, 19 X's for names and "999 " for
            // scores, not from the real entries. The table is centred on their sum.
            float[] columnWidths = new float[2];
            
            float totalWidth = 0;
            totalWidth += (columnWidths[0] = _smallFont.MeasureString("XXXXXXXXXXXXXXXXXXX ").X);
            totalWidth += (columnWidths[1] = _smallFont.MeasureString("999 ").X);

            float columnX = (viewport.Width - totalWidth) / 2;
            float columnY = titleSafeArea.Top;

            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, "Player",
                new Vector2(columnX, columnY), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, "Score",
                new Vector2(columnX + columnWidths[0], columnY), Color.Orange, Color.Black, 2);

            columnY += _smallFont.LineSpacing;

            // The reused list is cleared and refilled from _netPlayers on every draw, then sorted
            // by points, highest first. Local players' rows are red.
            players.Clear();
            foreach (KeyValuePair<NetworkGamer,PlayerEntity> player in _game._netPlayers)
            {
                players.Add(player.Value);
            }
            players.Sort(comparer);
            for (int i = 0; i < players.Count; ++i)
            {
                PlayerEntity netPlayer = players[i];
                DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, netPlayer.PlayerName,
                    new Vector2(columnX, columnY), netPlayer.Gamer.IsLocal ? Color.Red : Color.White, Color.Black, 2);
                DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, ToString(netPlayer.Points),
                    new Vector2(columnX + columnWidths[0], columnY), netPlayer.Gamer.IsLocal ? Color.Red : Color.White, Color.Black, 2);
                // The gamer picture sits one line-height left of the name at 90% of line height,
                // shifted down by the remaining 10% so it aligns with the row's bottom.
                if (netPlayer.Profile != null)
                {
                    float profileSize = _smallFont.LineSpacing * 0.9f;
                    float profilePad = (_smallFont.LineSpacing - profileSize);
                    spriteBatch.Draw(netPlayer.Profile.GamerPicture,
                        new Rectangle((int)(columnX - _smallFont.LineSpacing), (int)(columnY + profilePad), (int)profileSize, (int)profileSize), Color.White);
                }

                columnY += _smallFont.LineSpacing;
            }
        }
        List<PlayerEntity> players = new List<PlayerEntity>();
        /// <summary>
        /// Negating CompareTo puts higher scores first: 30 against 10 gives -1, so 30 sorts ahead.
        /// List.Sort is not stable, so players with equal scores may swap between frames.
        /// </summary>
        private class CompareByScore : IComparer<PlayerEntity>
        {
            public int Compare(PlayerEntity a, PlayerEntity b)
            {
                return -a.Points.CompareTo(b.Points);
            }
        }
        private static IComparer<PlayerEntity> comparer = new CompareByScore();
        /// <summary>
        /// The console draws before Begin. Everything else in this screen shares the one Begin/End
        /// pair below, and the base draw runs after End.
        /// </summary>
        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch,GameTime gameTime)
        {
		    console.Draw(device, spriteBatch,gameTime,false);
            spriteBatch.Begin();
            Viewport viewport = device.Viewport;
		    Rectangle titleSafeArea = viewport.TitleSafeArea;
            Vector2 screenCenter = new Vector2(viewport.Width / 2, viewport.Height / 2);
            float scale = viewport.Height / 1080.0f;
		    if(_game.CurrentGameState is PlayingState)
		    {
			    if(ShowScores)
			    {
                    DrawScoreList(spriteBatch,viewport);
			    }
			    else
			    {
				    if(_onScreenMessageTime > TimeSpan.Zero)
				    {
					    Vector2 s = _UIFont.MeasureString(_onScreenMessage);
					    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _onScreenMessage,
						    new Vector2(screenCenter.X-s.X/2,titleSafeArea.Top+_UIFont.LineSpacing),
						    Color.Red,Color.Black,2);
				    }
				    if(_onScreenMessageTime2 > TimeSpan.Zero)
				    {
					    Vector2 s = _UIFont.MeasureString(_onScreenMessage2);
					    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _onScreenMessage2,
						    new Vector2(screenCenter.X-s.X/2,titleSafeArea.Top+_UIFont.LineSpacing*2),
						    Color.Red,Color.Black,2);
				    }
				    // This runs every frame while _showBuy is above zero. Outside trial mode the
				    // first banner therefore stays cleared for the whole 5 seconds, including any
				    // message set during that time.
				    if(_showBuy > TimeSpan.Zero)
				    {
					    if (Guide.IsTrialMode)
                        {
                            int w = (int)(scale * _purchaseSign.Width);
                            int h = (int)(scale * _purchaseSign.Height);
					        spriteBatch.Draw(_purchaseSign,
						        new Rectangle((int)(screenCenter.X-w/2),titleSafeArea.Bottom-(_UIFont.LineSpacing+h),w,h),
                                Color.White);
					    } else
                        {
						    _onScreenMessageTime = TimeSpan.Zero; //Turn off equip new weapon message.
                        }
				    }

				    _builder.Length = 0;
				    _builder.Append("Score: ").Append(ToString(_game._player.Points));
                    Vector2 size = _UIFont.MeasureString(_builder);
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder,
					    new Vector2(titleSafeArea.Right - size.X, titleSafeArea.Top),
					    Color.White,Color.Black,2);
				    _builder.Length = 0;
				    // The ammo line reuses size.Y measured from the Score text, which is the same
				    // single-line height because both use _UIFont. The line turns red when ammo is
				    // zero or less.
				    _builder.Append("Ammo: ").Append(ToString(_game._player.Gun.Ammo)).Append("/").Append(ToString(_game._player.Gun.MaxAmmo));
                    if (_game._player.Gun.Ammo > 0)
                    {
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder,
                                new Vector2(titleSafeArea.Left, titleSafeArea.Bottom - size.Y),
                            Color.White, Color.Black, 2);
                    }
                    else
                    {
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder,
                                new Vector2(titleSafeArea.Left, titleSafeArea.Bottom - size.Y),
                            Color.Red, Color.Black, 2);
                    }
				    // Only the Minutes and Seconds parts are shown, so 1h 2m 5s displays as
				    // "02:05". The text is centred in the safe area.
				    if(_game._gameMode.IsTimed)
				    {
					    TimeSpan time = _game._gameMode.TimeRemaining;
					    _builder.Length = 0;
					    _builder.Append(ToString00(time.Minutes)).Append(":").Append(ToString00(time.Seconds));
					    size = _UIFont.MeasureString(_builder);
					    float timeX = titleSafeArea.Left+titleSafeArea.Width/2-size.X/2;
                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder,
						    new Vector2(timeX, titleSafeArea.Top),
						    Color.White,Color.Black,2);
				    }
			    }
		    }

		    
		    // ChooseGunMode is recomputed every draw from the whole seconds left. For example,
		    // 12.7 s truncates to 12, which shows the score list or controls, while 9.3 s becomes
		    // 9 and enables the picker.
		    if(_game.CurrentGameState is ReviewState)
		    {
				    ReviewState rs = (ReviewState) _game.CurrentGameState;
				    int seconds = (int) rs.reviewTime.TotalSeconds;
				    ChooseGunMode = false;
				    if(seconds < 10) // Only display this for the last 10 seconds
				    {
					    ChooseGunMode = true; // Lets people switch the gun during downtime.
				    }
				    _builder.Length = 0;
                    _builder.Append("Next Round In: ").Append(ToString(seconds));
                    Vector2 size = _UIFont.MeasureString(_builder);
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder,
					    new Vector2(titleSafeArea.Left, titleSafeArea.Bottom-size.Y),
					    Color.White,Color.Black,2);
                // The picker wins; otherwise practice mode shows the controls help, and normal
                // play shows the score list.
                if (ChooseGunMode)
                {
                    DrawGunSelect(device, spriteBatch, gameTime,viewport);
                }
                else if (AvatarPaintballGame.Instance.PracticeMode)
                {
                    DrawControlsHelp(spriteBatch, viewport);
                }
                else
                {
                    DrawScoreList(spriteBatch, viewport);
                }
		    }
            spriteBatch.End();
            base.OnDraw(device, spriteBatch,gameTime);
        }
    }
}
