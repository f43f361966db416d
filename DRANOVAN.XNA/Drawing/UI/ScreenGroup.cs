using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games;

namespace DRANOVAN.XNA.Drawing.UI
{
    /// <summary>
    /// A screen holding a stack of screens. The top screen is shown, and so is each screen below it
    /// for as long as every screen above is a popup; these update and draw from the bottom up.
    /// </summary>
    public class ScreenGroup : Screen
    {
        #region Fields

        private readonly List<Screen> _screens = new List<Screen>();

        #endregion

        #region Constructor

        public ScreenGroup(bool acceptInput, bool isPopup)
            : base(acceptInput, isPopup)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The top of the stack; null when it is empty.
        /// </summary>
        public Screen CurrentScreen
        {
            get { return _screens.Count == 0 ? null : _screens[_screens.Count - 1]; }
        }

        #endregion

        #region Stack

        public void PushScreen(Screen screen)
        {
            _screens.Add(screen);
            // Nothing prevents pushing a screen already on the stack or on another group; Owner
            // then points here.
            screen.Owner = this;
        }

        public void PopScreen()
        {
            if (_screens.Count > 0)
            {
                RemoveScreen(_screens[_screens.Count - 1]);
            }
        }

        /// <summary>
        /// Removes every screen, and empties the groups among them too.
        /// </summary>
        public void Clear()
        {
            // Works from the top down, raising DeActivated for each screen before emptying a
            // group.
            while (_screens.Count > 0)
            {
                Screen screen = _screens[_screens.Count - 1];
                RemoveScreen(screen);

                ScreenGroup group = screen as ScreenGroup;
                if (group != null)
                {
                    group.Clear();
                }
            }
        }

        internal void RemoveScreen(Screen screen)
        {
            // Removes the topmost copy. Owner is cleared only when no copy remains and this group
            // owns it.
            int index = _screens.LastIndexOf(screen);
            if (index < 0)
            {
                return;
            }

            _screens.RemoveAt(index);
            if (screen.Owner == this && !_screens.Contains(screen))
            {
                screen.Owner = null;
            }
            // Raised for every removal, even when a copy is still on the stack lower down.
            screen.RaiseDeActivated();
        }

        /// <summary>
        /// The screens shown, bottom first.
        /// </summary>
        private List<Screen> GetVisibleScreens()
        {
            int first = _screens.Count - 1;
            // Stops at index 0, so the bottom screen is always shown even if it is a popup. An
            // empty stack gives -1 and an empty list.
            while (first > 0 && _screens[first].IsPopup)
            {
                first--;
            }

            // GetRange copies, so screens removed while updating or drawing do not disturb the
            // caller's loop.
            return first < 0 ? new List<Screen>() : _screens.GetRange(first, _screens.Count - first);
        }

        /// <summary>
        /// The screen that gets this frame's input: from the top of the shown screens down, the first
        /// that accepts input; a group hands it on to its own screens.
        /// </summary>
        internal Screen FindInputReceiver()
        {
            List<Screen> visible = GetVisibleScreens();
            for (int i = visible.Count - 1; i >= 0; i--)
            {
                Screen screen = visible[i];
                if (!screen.AcceptInput)
                {
                    continue;
                }

                ScreenGroup group = screen as ScreenGroup;
                if (group == null)
                {
                    return screen;
                }

                // A group that accepts input but has no receiver passes it on to the screens below
                // it.
                Screen receiver = group.FindInputReceiver();
                if (receiver != null)
                {
                    return receiver;
                }
            }

            return null;
        }

        #endregion

        #region Screen Overrides

        public override void Update(DRANOVANGame game, GameTime gameTime)
        {
            base.Update(game, gameTime);

            // Bottom first, so a popup updates after the screens it covers.
            foreach (Screen screen in GetVisibleScreens())
            {
                // A screen removed earlier in this frame is not updated.
                if (screen.Owner == this)
                {
                    screen.Update(game, gameTime);
                }
            }
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (Screen screen in GetVisibleScreens())
            {
                screen.Draw(device, spriteBatch, gameTime);
            }

            base.OnDraw(device, spriteBatch, gameTime);
        }

        #endregion
    }
}
