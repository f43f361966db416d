// Stand-in for the XNA Framework 3.1 game loop (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Runs fixed 1/60 s frames driven by the pad script on standard input (see <see cref="PadScript"/>).
    /// </summary>
    public class Game : IDisposable
    {
        #region Fields
        private static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);
        private GameTime _gameTime;
        private PadScript _padScript;
        private bool _initialized;
        private bool _exitRequested;
        private int _frame;
        #endregion

        public Game()
        {
            Content = new ContentManager();
            Components = new GameComponentCollection();
            Components.ComponentAdded = OnComponentAdded;
        }

        #region Properties
        public ContentManager Content { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public GameComponentCollection Components { get; private set; }
        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }
        #endregion

        #region Public Methods
        public void Run()
        {
            // Frames are paced to the clock only when neither console stream is redirected;
            // otherwise they run back to back, unlike XNA, which always paces its fixed step.
            bool paced = !Console.IsInputRedirected && !Console.IsOutputRedirected;
            _padScript = new PadScript(Console.In, paced);
            _gameTime = new GameTime();
            _frame = 0;
            _exitRequested = false;
            GraphicsDevice = GraphicsDeviceManager.CreateDevice();
            Initialize();

            Stopwatch clock = Stopwatch.StartNew();
            while (!_exitRequested)
            {
                Tick();
                if (paced)
                {
                    TimeSpan ahead = FrameTime * _frame - clock.Elapsed;
                    if (ahead > TimeSpan.Zero)
                    {
                        Thread.Sleep(ahead);
                    }
                }
            }
            UnloadContent();
        }

        /// <summary>
        /// Runs one frame: takes the frame's pad-script line, advances the time, updates, draws and presents.
        /// </summary>
        public void Tick()
        {
            // Running out of pad-script frames ends the loop, which has no counterpart in XNA.
            if (!_padScript.NextFrame())
            {
                Exit();
                return;
            }
            _frame++;
            // Game time advances one fixed step per Tick, and the stub never runs extra Updates to
            // catch up with real time as XNA does.
            _gameTime.ElapsedGameTime = FrameTime;
            _gameTime.TotalGameTime += FrameTime;
            GraphicsDevice.FrameNumber = _frame;
            GraphicsDevice.TotalGameTime = _gameTime.TotalGameTime;
            Update(_gameTime);
            Draw(_gameTime);
            GraphicsDevice.Present();
        }

        public void Exit()
        {
            _exitRequested = true;
        }

        public void Dispose()
        {
            Content.Unload();
        }
        #endregion

        #region Protected Methods
        protected virtual void Initialize()
        {
            _initialized = true;
            foreach (IGameComponent component in new List<IGameComponent>(Components))
            {
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            // Updates every GameComponent in insertion order, without XNA's Enabled check or
            // UpdateOrder sorting.
            foreach (IGameComponent component in new List<IGameComponent>(Components))
            {
                GameComponent updateable = component as GameComponent;
                if (updateable != null)
                {
                    updateable.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }
        #endregion

        private void OnComponentAdded(IGameComponent component)
        {
            if (_initialized)
            {
                component.Initialize();
            }
        }
    }
}
