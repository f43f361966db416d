// Stand-in for the XNA Framework 3.1 Guide (the Xbox 360 / Xbox LIVE system overlay: sign-in, message boxes,
// storage selector, Marketplace, game invites), written for this project from its callers. The Guide prints to
// standard output and takes its answers from controller One.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Warning = 2,
        Alert,
    }

    public static class Guide
    {
        #region Private Types and Fields

        private sealed class Box
        {
            public string Title;
            public string Text;
            public string[] Buttons;
            public int Focus;
            public bool Answered;
            public int? Choice;
            public GamerAsyncResult Result;
        }

        private static readonly Buttons[] BoxButtons = { Buttons.DPadUp, Buttons.DPadDown, Buttons.A, Buttons.B };
        private static readonly Queue<GamerAsyncResult> _callbacks = new Queue<GamerAsyncResult>();
        private static Box _box;
        private static Buttons _previousButtons;

        #endregion

        #region Trial, Sign-in and Marketplace

        /// <summary>The billing stand-in never sells the game: only a caller's own assignment ends the trial.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            // Follows SimulateTrialMode alone, and that starts true, while XNA's SimulateTrialMode
            // defaults to false. Here the game runs as a trial until a caller sets it to false.
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return _box != null; }
        }

        /// <summary>Signs in one profile per pane, on controllers One, Two, ...</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            // Signs in at once with no sign-in UI and ignores onlineOnly. XNA instead shows the
            // sign-in panes and lets each user choose a profile.
            for (int pane = 0; pane < paneCount; pane++)
            {
                SignedInGamer gamer = SignedInGamer.Profile((PlayerIndex)pane);
                if (!Gamer.SignedInList.Contains(gamer))
                {
                    Gamer.SignedInList.Add(gamer);
                }
                Console.WriteLine("Signed in as " + gamer.Gamertag);
            }
        }

        /// <summary>Each recipient that is a signed-in profile accepts at once (see <see cref="NetworkSession"/>).</summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            NetworkSession.Invite(Gamer.SignedInGamers[player], recipients);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer == null)
            {
                throw new GamerPrivilegeException("No gamer is signed in on controller " + player + ".");
            }
            // Prints a line and never buys anything, whereas XNA opens the Marketplace for the
            // gamer. An empty controller throws here as a GamerPrivilegeException.
            Console.WriteLine("Marketplace: " + gamer.Gamertag + " did not purchase");
        }

        #endregion

        #region Message Boxes and Storage Selector

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            // The icon is ignored and the box is only printed to standard output.
            return Show(title, text, new List<string>(buttons).ToArray(), focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GamerAsyncResult)result).End();
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // The player is ignored and the only choice is a single device. Cancelling with B
            // makes EndShowStorageDeviceSelector return null.
            return Show("Select Storage Device", null, new string[] { "Hard Drive" }, 0, callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return EndShowMessageBox(result) == null ? null : new StorageDevice();
        }

        private static IAsyncResult Show(string title, string text, string[] buttons, int focus, AsyncCallback callback,
            object state)
        {
            if (_box != null)
            {
                // XNA signals this case with GuideAlreadyVisibleException; this stub throws
                // InvalidOperationException instead.
                throw new InvalidOperationException("The Guide is already visible.");
            }
            _box = new Box
            {
                Title = title,
                Text = text,
                Buttons = buttons,
                Focus = focus,
                Result = new GamerAsyncResult(callback, state),
            };
            Print();
            return _box.Result;
        }

        private static void Print()
        {
            Console.WriteLine("== Guide: " + _box.Title + " ==");
            if (!string.IsNullOrEmpty(_box.Text))
            {
                Console.WriteLine(_box.Text);
            }
            for (int i = 0; i < _box.Buttons.Length; i++)
            {
                Console.WriteLine((i == _box.Focus ? "> " : "  ") + (i + 1) + ". " + _box.Buttons[i]);
            }
        }

        /// <summary>The box stays up for the rest of the frame, so the game does not see the press that answered it.</summary>
        private static void Answer(int? choice)
        {
            Console.WriteLine(choice == null ? "Guide: cancelled" : "Guide: chose " + _box.Buttons[choice.Value]);
            _box.Answered = true;
            _box.Choice = choice;
        }

        #endregion

        #region Game Thread

        internal static void Reset()
        {
            Gamer.SignedInList.Clear();
            NetworkSession.Reset();
            _callbacks.Clear();
            _box = null;
            _previousButtons = 0;
        }

        internal static void QueueCallback(GamerAsyncResult result)
        {
            _callbacks.Enqueue(result);
        }

        /// <summary>Closes a box answered in the previous frame or runs the shown one from controller One's presses,
        /// then runs the completions queued so far.</summary>
        internal static void Update()
        {
            GamePadState pad = GamePad.GetRawState(PlayerIndex.One);
            Buttons down = 0;
            foreach (Buttons button in BoxButtons)
            {
                if (pad.IsButtonDown(button))
                {
                    down |= button;
                }
            }
            Buttons pressed = down & ~_previousButtons;
            _previousButtons = down;

            if (_box != null && _box.Answered)
            {
                Box box = _box;
                _box = null;
                box.Result.Complete(box.Choice, null);
            }
            else if (_box != null)
            {
                if ((pressed & Buttons.A) != 0)
                {
                    Answer(_box.Focus);
                }
                else if ((pressed & Buttons.B) != 0)
                {
                    Answer(null);
                }
                else if ((pressed & (Buttons.DPadUp | Buttons.DPadDown)) != 0)
                {
                    int step = (pressed & Buttons.DPadUp) != 0 ? -1 : 1;
                    _box.Focus = Math.Clamp(_box.Focus + step, 0, _box.Buttons.Length - 1);
                    Print();
                }
            }

            for (int count = _callbacks.Count; count > 0; count--)
            {
                _callbacks.Dequeue().RunCallback();
            }
        }

        #endregion
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            // Gamer services start with the game: nobody signed in, no Guide shown.
            Guide.Reset();
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }

    /// <summary>The IAsyncResult of every Begin* call; its callback runs at the next GamerServicesComponent update.</summary>
    internal sealed class GamerAsyncResult : IAsyncResult
    {
        private readonly AsyncCallback _callback;
        private ManualResetEvent _waitHandle;
        private object _result;
        private Exception _error;

        internal GamerAsyncResult(AsyncCallback callback, object asyncState)
        {
            _callback = callback;
            AsyncState = asyncState;
        }

        public object AsyncState { get; private set; }

        public bool IsCompleted { get; private set; }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (_waitHandle == null)
                {
                    _waitHandle = new ManualResetEvent(IsCompleted);
                }
                return _waitHandle;
            }
        }

        internal static GamerAsyncResult Completed(object result, AsyncCallback callback, object asyncState)
        {
            GamerAsyncResult asyncResult = new GamerAsyncResult(callback, asyncState);
            asyncResult.Complete(result, null);
            return asyncResult;
        }

        internal static GamerAsyncResult Failed(Exception error, AsyncCallback callback, object asyncState)
        {
            GamerAsyncResult asyncResult = new GamerAsyncResult(callback, asyncState);
            asyncResult.Complete(null, error);
            return asyncResult;
        }

        internal void Complete(object result, Exception error)
        {
            _result = result;
            _error = error;
            IsCompleted = true;
            if (_waitHandle != null)
            {
                _waitHandle.Set();
            }
            if (_callback != null)
            {
                Guide.QueueCallback(this);
            }
        }

        internal void RunCallback()
        {
            _callback(this);
        }

        internal object End()
        {
            if (_error != null)
            {
                throw _error;
            }
            return _result;
        }
    }
}
