// Stand-in for the XNA Framework 3.1 graphics device (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    [Flags]
    public enum ClearOptions
    {
        DepthBuffer = 2
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
    }

    /// <summary>
    /// Draws nothing. <see cref="Present"/> prints the frame's text screen (what SpriteBatch drew) when it differs from
    /// the last one printed.
    /// </summary>
    public class GraphicsDevice
    {
        #region Fields
        private readonly List<string> _keys = new List<string>();
        private readonly List<string> _items = new List<string>();
        private List<string> _printed = new List<string>();
        #endregion

        internal GraphicsDevice(int width, int height)
        {
            PresentationParameters = new PresentationParameters();
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            Viewport viewport = new Viewport();
            viewport.Width = width;
            viewport.Height = height;
            viewport.MaxDepth = 1f;
            Viewport = viewport;
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
        }

        #region Properties
        public Viewport Viewport { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        internal int FrameNumber { get; set; }
        internal TimeSpan TotalGameTime { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing in this stub, whereas XNA clears the render target to this color.
        /// </summary>
        public void Clear(Color color)
        {
        }

        /// <summary>
        /// Also ignored here; XNA clears the buffers named in options with the given color, depth
        /// and stencil.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void Present()
        {
            if (!_items.SequenceEqual(_printed))
            {
                StringBuilder text = new StringBuilder();
                text.AppendFormat("== frame {0} ({1:00}:{2:00}) ==", FrameNumber, (int)TotalGameTime.TotalMinutes, TotalGameTime.Seconds).AppendLine();
                foreach (string item in _items)
                {
                    text.AppendLine(item);
                }
                Console.Out.Write(text.ToString());
                Console.Out.Flush();
                _printed = new List<string>(_items);
            }
            _keys.Clear();
            _items.Clear();
        }

        /// <summary>
        /// Adds an item to this frame's text screen, or replaces the text of the item drawn before under the same key.
        /// </summary>
        internal void Show(string key, string text)
        {
            int index = _keys.IndexOf(key);
            if (index < 0)
            {
                _keys.Add(key);
                _items.Add(text);
            }
            else
            {
                _items[index] = text;
            }
        }
        #endregion
    }
}
