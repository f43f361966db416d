/*
 * Runs the engine's frame loop over the XNA Game: Update runs components, reads the controllers,
 * hands input to the single screen the root ScreenGroup picks, updates the screen stack, then
 * pumps the network session and the sound manager, while Draw clears and draws the stack. Hosting
 * and joining are asynchronous: a Begin method starts the operation, its End callback stores the
 * session through SetSession, and success or failure comes back through overridable hooks. Because
 * hooks can leave the session, the network code rechecks CurrentNetworkSession after every call
 * that runs game code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Audio;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Input;
using DRANOVAN.XNA.Net;
using DRANOVAN.XNA.Reflection;

namespace DRANOVAN.XNA.Games
{
    /// <summary>
    /// Base game: screens, controllers, sound and the network session.
    /// </summary>
    public class DRANOVANGame : Game
    {
        #region Definitions/Enums

        public enum ScreenModes
        {
            Widescreen
        }

        /// <summary>
        /// Asset path under the Content root, loaded on the first read of EngineFont.
        /// </summary>
        private const string EngineFontName = "Fonts\\EngineFont";

        #endregion

        #region Fields

        private readonly GraphicsDeviceManager _graphics;
        /// <summary>
        /// One reader reused for every packet; each ReceiveData call refills it.
        /// </summary>
        private readonly PacketReader _packetReader = new PacketReader();
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Kept apart from _spriteBatch and created on the first error, so DrawError never calls
        /// Begin on the batch the screens use.
        /// </summary>
        private SpriteBatch _errorBatch;
        private SpriteFont _engineFont;
        /// <summary>
        /// Set before OnFirstFrame runs, so the hook is called once even if it throws and Update is
        /// called again.
        /// </summary>
        private bool _firstFrameDone;

        /// <summary>
        /// The game being run: actions are ticked with it, and the engine's static code reads it.
        /// </summary>
        internal static DRANOVANGame Current;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once per process, so SignedOut is subscribed once however many games are built; the
        /// handler reaches whichever game is in Current.
        /// </summary>
        static DRANOVANGame()
        {
            PauseDuringGuide = true;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;
        }

        protected DRANOVANGame(ScreenModes screenMode)
        {
            _graphics = new GraphicsDeviceManager(this);
            // Widescreen gives a 1280x720 back buffer.
            if (screenMode == ScreenModes.Widescreen)
            {
                _graphics.PreferredBackBufferWidth = 1280;
                _graphics.PreferredBackBufferHeight = 720;
            }

            Content.RootDirectory = "Content";

            // The root group accepts input and is not a popup; it is protected, so subclasses push
            // their screens onto it.
            ScreenManager = new ScreenGroup(true, false);
            InputManager = new InputManager();

            // GetType returns the concrete game's type, so the assembly registered is the one
            // holding that derived class.
            ReflectionTools.RegisterAssembly(GetType().Assembly);

            // Set last, so static code sees the game only after its managers exist.
            Current = this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// When set, screens are neither updated nor given input while the Guide is shown.
        /// </summary>
        public static bool PauseDuringGuide { get; set; }

        public NetworkSession CurrentNetworkSession { get; private set; }

        protected ScreenGroup ScreenManager { get; private set; }

        protected InputManager InputManager { get; private set; }

        internal SpriteFont EngineFont
        {
            get
            {
                if (_engineFont == null)
                {
                    // Loaded on first use; DrawError reads it too, so the font may first load
                    // while an error is being reported.
                    _engineFont = Content.Load<SpriteFont>(EngineFontName);
                }
                return _engineFont;
            }
        }

        #endregion

        #region Game Overrides

        protected override void Initialize()
        {
            // Created here because the graphics device exists by now, and before base.Initialize,
            // which calls LoadContent, so overrides of LoadContent can use the batch.
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            if (!_firstFrameDone)
            {
                _firstFrameDone = true;
                // Runs before base.Update and before any screen is updated in this frame.
                OnFirstFrame();
            }

            // Components first: the Guide's callbacks change screens before they update and draw.
            base.Update(gameTime);

            // Read after components update and before dispatch, so this frame's presses reach the
            // receiver.
            InputManager.Update();

            // With PauseDuringGuide on and the Guide shown, screens get neither input nor updates,
            // while the network and sound below keep running.
            if (!PauseDuringGuide || !Guide.IsVisible)
            {
                // The receiver is chosen before any handler runs, so a screen pushed or popped
                // while input is handled does not see the same press in this frame.
                Screen receiver = ScreenManager.FindInputReceiver();
                if (receiver != null)
                {
                    receiver.HandleInput(InputManager, gameTime);
                }

                // Screens update after input, so changes made by input handlers are seen in the
                // same frame's update.
                ScreenManager.Update(this, gameTime);
            }

            UpdateNetwork();

            SoundManager.Instance.Update();
        }

        protected override void Draw(GameTime gameTime)
        {
            // Clears to black first; screens with a BackgroundColor clear again over it.
            GraphicsDevice.Clear(Color.Black);
            ScreenManager.Draw(GraphicsDevice, _spriteBatch, gameTime);
            base.Draw(gameTime);
        }

        #endregion

        #region Hooks

        /// <summary>
        /// Runs once, on the first update after the content is loaded, before any screen is updated.
        /// </summary>
        protected virtual void OnFirstFrame()
        {
        }

        protected virtual void OnPlayerSignedOut(SignedInGamer gamer)
        {
        }

        private static void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // A sign-out before any game is constructed is ignored.
            if (Current != null)
            {
                Current.OnPlayerSignedOut(e.Gamer);
            }
        }

        #endregion

        #region Guide

        /// <summary>
        /// Opens the Marketplace for the player; nothing happens while the Guide is already shown.
        /// </summary>
        public void ShowMarketPlace(PlayerIndex player)
        {
            if (Guide.IsVisible)
            {
                return;
            }

            // With no profile signed in on that controller, the one-pane, online-only sign-in is
            // shown and the Marketplace is not opened; the call has to be made again after signing
            // in.
            if (Gamer.SignedInGamers[player] == null)
            {
                Guide.ShowSignIn(1, true);
                return;
            }

            try
            {
                Guide.ShowMarketplace(player);
            }
            catch (GamerPrivilegeException)
            {
                // This profile may not buy content.
            }
        }

        #endregion

        #region Errors

        /// <summary>
        /// Draws and presents a frame showing the error and where to report it. Never throws.
        /// </summary>
        public void DrawError(Exception exception, string url)
        {
            GraphicsDevice device;
            try
            {
                // If the device cannot even be read or cleared, nothing is drawn or presented.
                device = GraphicsDevice;
                device.Clear(Color.Black);
            }
            catch
            {
                return;
            }

            try
            {
                if (_errorBatch == null)
                {
                    _errorBatch = new SpriteBatch(device);
                }

                SpriteFont font = EngineFont;
                Rectangle area = device.Viewport.TitleSafeArea;
                _errorBatch.Begin();
                try
                {
                    Vector2 position = new Vector2(area.Left, area.Top);
                    // One line per exception in the inner chain, then a blank line and the url: a
                    // wrapper with one inner exception puts the url on the fourth line.
                    for (Exception e = exception; e != null; e = e.InnerException)
                    {
                        _errorBatch.DrawString(font, e.Message, position, Color.White);
                        position.Y += font.LineSpacing;
                    }
                    position.Y += font.LineSpacing;
                    _errorBatch.DrawString(font, url, position, Color.White);
                }
                finally
                {
                    // Ends the batch even when a draw fails, so the next DrawError can Begin it
                    // again.
                    _errorBatch.End();
                }
            }
            catch
            {
            }

            try
            {
                // Presented in its own try, so the cleared frame is still shown when drawing the
                // text fails.
                device.Present();
            }
            catch
            {
            }
        }

        #endregion

        #region Network Session

        protected void BeginHostGame(NetworkSessionType sessionType, NetworkSessionProperties properties, IEnumerable<SignedInGamer> localGamers, int maxGamers)
        {
            try
            {
                // Zero private slots; the result goes to EndHostGame, and a failure to start
                // reports OnEndHostGame(false) straight away.
                NetworkSession.BeginCreate(sessionType, localGamers, maxGamers, 0, properties, EndHostGame, null);
            }
            catch (Exception)
            {
                OnEndHostGame(false);
            }
        }

        private void EndHostGame(IAsyncResult result)
        {
            NetworkSession session;
            try
            {
                session = NetworkSession.EndCreate(result);
            }
            catch (Exception)
            {
                OnEndHostGame(false);
                return;
            }

            // The session is stored and its events hooked before OnEndHostGame(true), so the hook
            // can use CurrentNetworkSession.
            SetSession(session);
            OnEndHostGame(true);
        }

        /// <summary>
        /// Joining a listed session and joining by invitation both report through OnJoinGameEnd.
        /// </summary>
        protected void BeginJoinGame(AvailableNetworkSession session)
        {
            try
            {
                NetworkSession.BeginJoin(session, EndJoinGame, null);
            }
            catch (Exception)
            {
                OnJoinGameEnd(false);
            }
        }

        private void EndJoinGame(IAsyncResult result)
        {
            NetworkSession session;
            try
            {
                session = NetworkSession.EndJoin(result);
            }
            catch (Exception)
            {
                OnJoinGameEnd(false);
                return;
            }

            SetSession(session);
            OnJoinGameEnd(true);
        }

        protected void BeginJoinInvitedGame(IEnumerable<SignedInGamer> localGamers)
        {
            try
            {
                NetworkSession.BeginJoinInvited(localGamers, EndJoinInvitedGame, null);
            }
            catch (Exception)
            {
                OnJoinGameEnd(false);
            }
        }

        private void EndJoinInvitedGame(IAsyncResult result)
        {
            NetworkSession session;
            try
            {
                session = NetworkSession.EndJoinInvited(result);
            }
            catch (Exception)
            {
                OnJoinGameEnd(false);
                return;
            }

            SetSession(session);
            OnJoinGameEnd(true);
        }

        /// <summary>
        /// Leaves and disposes the current session, if any. Raises no session events.
        /// </summary>
        protected void LeaveGame()
        {
            NetworkSession session = CurrentNetworkSession;
            if (session == null)
            {
                return;
            }

            // Cleared first, so UpdateNetwork and ReceiveMessages see the change and stop using
            // this session; the handlers are removed so its later events reach no hook.
            CurrentNetworkSession = null;
            session.GamerJoined -= Session_GamerJoined;
            session.GamerLeft -= Session_GamerLeft;
            session.SessionEnded -= Session_SessionEnded;

            if (!session.IsDisposed)
            {
                session.Dispose();
            }
        }

        private void SetSession(NetworkSession session)
        {
            CurrentNetworkSession = session;
            session.GamerJoined += Session_GamerJoined;
            session.GamerLeft += Session_GamerLeft;
            session.SessionEnded += Session_SessionEnded;
        }

        protected virtual void OnEndHostGame(bool success)
        {
        }

        protected virtual void OnJoinGameEnd(bool success)
        {
        }

        protected virtual void OnGamerJoined(NetworkGamer gamer)
        {
        }

        protected virtual void OnGamerLeft(NetworkGamer gamer)
        {
        }

        public virtual void OnSessionEnded(NetworkSessionEndReason reason)
        {
            // By default an ended session is left and disposed; an override that skips base keeps
            // CurrentNetworkSession set.
            LeaveGame();
        }

        protected virtual void OnMessage(Message message)
        {
        }

        /// <summary>
        /// Called once a frame while in a session, after the incoming messages are handled.
        /// </summary>
        protected virtual void SendNetworkUpdates(NetworkSession session)
        {
        }

        private void Session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            OnGamerJoined(e.Gamer);
        }

        private void Session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            OnGamerLeft(e.Gamer);
        }

        private void Session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            OnSessionEnded(e.EndReason);
        }

        private void UpdateNetwork()
        {
            NetworkSession session = CurrentNetworkSession;
            if (session == null)
            {
                return;
            }

            // Update raises the session's joined, left and ended events; if a handler left the
            // session, CurrentNetworkSession no longer matches and the frame's network work stops
            // here.
            session.Update();
            if (CurrentNetworkSession != session)
            {
                return;
            }

            // Incoming messages are handled before SendNetworkUpdates, so what is sent reflects
            // the data received this frame.
            ReceiveMessages(session);
            if (CurrentNetworkSession != session)
            {
                return;
            }

            SendNetworkUpdates(session);
        }

        private void ReceiveMessages(NetworkSession session)
        {
            for (int i = 0; i < session.LocalGamers.Count; i++)
            {
                LocalNetworkGamer gamer = session.LocalGamers[i];
                // Drains every queued packet for this local gamer before moving on to the next
                // one.
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamer.ReceiveData(_packetReader, out sender);

                    // The sender has left the session.
                    if (sender == null)
                    {
                        // The packet is dropped and the loop goes on to the next one.
                        continue;
                    }

                    // A packet may carry several messages, read one after another until the reader
                    // is used up; a null from Message.Read abandons the rest of that packet.
                    while (_packetReader.Position < _packetReader.Length)
                    {
                        Message message = Message.Read(_packetReader, sender);
                        if (message == null)
                        {
                            break;
                        }

                        OnMessage(message);
                        // If OnMessage left the session, the remaining packets and messages are
                        // not read.
                        if (CurrentNetworkSession != session)
                        {
                            return;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
