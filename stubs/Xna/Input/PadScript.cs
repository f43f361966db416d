// Stand-in for the XNA Framework 3.1 input (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Controller One's input: one line per frame. A button name presses it for that frame; "Left x y" / "Right x y"
    /// hold a thumbstick, "LeftTrigger v" / "RightTrigger v" a trigger; "SignOut" signs controller One's profile out;
    /// "wait N" lets N frames pass; blank lines and "# ..." are skipped. Paced runs read in the background and take
    /// a line when one has arrived.
    /// </summary>
    internal sealed class PadScript
    {
        #region Fields
        private readonly TextReader _reader;
        private readonly ConcurrentQueue<string> _lines;
        private volatile bool _ended;
        private int _waitFrames;
        #endregion

        internal PadScript(TextReader reader, bool background)
        {
            GamePad.Pressed = 0;
            GamePad.LeftStick = Vector2.Zero;
            GamePad.RightStick = Vector2.Zero;
            GamePad.LeftTrigger = 0f;
            GamePad.RightTrigger = 0f;
            if (!background)
            {
                _reader = reader;
                return;
            }
            _lines = new ConcurrentQueue<string>();
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    _lines.Enqueue(line);
                }
                _ended = true;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Applies this frame's input; false once the input has ended.
        /// </summary>
        internal bool NextFrame()
        {
            GamePad.Pressed = 0;
            if (_waitFrames > 0)
            {
                _waitFrames--;
                return true;
            }
            while (true)
            {
                string line;
                if (_reader != null)
                {
                    line = _reader.ReadLine();
                    if (line == null)
                    {
                        return false;
                    }
                }
                else if (!_lines.TryDequeue(out line))
                {
                    return !(_ended && _lines.IsEmpty);
                }

                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                if (words[0] == "wait")
                {
                    _waitFrames = int.Parse(words[1], CultureInfo.InvariantCulture) - 1;
                    if (_waitFrames < 0)
                    {
                        continue;
                    }
                    return true;
                }
                Apply(words);
                return true;
            }
        }

        private static void Apply(string[] words)
        {
            Buttons button;
            switch (words[0])
            {
                case "Left":
                    GamePad.LeftStick = new Vector2(Number(words[1]), Number(words[2]));
                    break;
                case "Right":
                    GamePad.RightStick = new Vector2(Number(words[1]), Number(words[2]));
                    break;
                case "LeftTrigger":
                    GamePad.LeftTrigger = Number(words[1]);
                    break;
                case "RightTrigger":
                    GamePad.RightTrigger = Number(words[1]);
                    break;
                case "SignOut":
                    SignedInGamer.SignOut(PlayerIndex.One);
                    break;
                default:
                    if (Enum.TryParse(words[0], out button) && Enum.IsDefined(button))
                    {
                        GamePad.Pressed |= button;
                    }
                    break;
            }
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }
    }
}
