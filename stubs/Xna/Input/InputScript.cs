// Stand-in plumbing (no XNA counterpart): reads the input script that the README describes, one frame's worth of lines at a time.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Turns script lines into GamePad, Keyboard and Hooks calls, one frame per NextFrame. A frame
    /// still owed by wait or a pad line passes untouched. Otherwise every pad is released and lines
    /// are applied until one takes frames, while lines such as plug or key apply within the same
    /// frame.
    /// </summary>
    internal sealed class InputScript
    {
        readonly TextReader reader;
        // From a terminal the lines come through a reader thread, so frames pass while nobody types.
        readonly BlockingCollection<string> lines;
        int framesLeft;
        bool ended;

        internal InputScript(TextReader reader, bool interactive)
        {
            this.reader = reader;
            if (interactive)
            {
                lines = new BlockingCollection<string>();
                Thread thread = new Thread(ReadAll) { IsBackground = true, Name = "Input script" };
                thread.Start();
            }
        }

        /// <summary>Applies the lines of one frame; false once the input has ended.</summary>
        internal bool NextFrame()
        {
            bool more = ReadFrame();
            Keyboard.NextFrame();
            return more;
        }

        bool ReadFrame()
        {
            if (framesLeft > 0)
            {
                framesLeft--;
                return true;
            }
            GamePad.ReleaseAll();
            while (!ended)
            {
                string line;
                if (lines == null)
                {
                    line = reader.ReadLine();
                }
                else if (!lines.TryTake(out line))
                {
                    // At a terminal, when no line has been typed yet, the frame passes with the
                    // pads released.
                    return true;
                }
                if (line == null)
                {
                    ended = true;
                    break;
                }
                if (Apply(line))
                    return true;
            }
            return false;
        }

        void ReadAll()
        {
            string line;
            do
            {
                try
                {
                    line = reader.ReadLine();
                }
                catch (IOException)
                {
                    line = null;
                }
                lines.Add(line);
            }
            while (line != null);
        }

        // Applies one line; true when it takes frames (the first of them is this one).
        bool Apply(string line)
        {
            int comment = line.IndexOf('#');
            if (comment >= 0)
                line = line.Substring(0, comment);
            line = line.Trim();
            if (line.Length == 0)
                return false;

            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            PlayerIndex pad;
            int number;
            switch (command)
            {
                case "wait":
                    if (words.Length == 2 && TryInt(words[1], out number) && number > 0)
                    {
                        // wait 3 takes this frame and the next two. A value of 0, a negative
                        // number or extra words make the line do nothing.
                        framesLeft = number - 1;
                        return true;
                    }
                    return false;
                case "unplug":
                case "plug":
                    if (words.Length == 2 && TryPad(words[1], out pad))
                        GamePad.SetConnected(pad, command == "plug");
                    return false;
                case "signin":
                    if (words.Length == 2 && TryPad(words[1], out pad))
                        Hooks.SignIn(pad);
                    return false;
                case "signout":
                    if (words.Length == 2 && TryPad(words[1], out pad))
                        Hooks.SignOut(pad);
                    return false;
                case "box":
                    if (words.Length == 2 && TryInt(words[1], out number))
                        Hooks.NextBoxButton(number);
                    return false;
                case "invite":
                    if (words.Length == 2 && TryPad(words[1], out pad))
                        Hooks.Invite(pad);
                    return false;
                case "screen":
                    if (words.Length == 1)
                        Hooks.PrintScreen();
                    return false;
                case "key":
                    if (words.Length == 2 && Enum.TryParse(words[1], true, out Keys key) && Enum.IsDefined(key))
                        Keyboard.Queue(key);
                    return false;
                case "type":
                    // The trimmed line starts with type, so cutting four characters leaves the
                    // text; type on its own queues only Enter.
                    QueueText(line.Substring(4).Trim());
                    return false;
            }
            return TryPad(words[0], out pad) && ApplyPad(pad, words);
        }

        // `P INPUT... [xN]`: the pad holds the inputs for N frames.
        bool ApplyPad(PlayerIndex pad, string[] words)
        {
            int count = words.Length;
            int frames = 1;
            string last = words[count - 1];
            // For 1 A B x3, the count drops to 3, so pad 1 holds A and B for three frames; x0 is
            // rejected.
            if (count > 1 && last.Length > 1 && (last[0] == 'x' || last[0] == 'X') && TryInt(last.Substring(1), out frames))
                count--;
            if (count < 2 || frames < 1)
                return false;

            Buttons buttons = 0;
            Vector2 leftStick = Vector2.Zero, rightStick = Vector2.Zero;
            float leftTrigger = 0f, rightTrigger = 0f;
            // Each word must be LT, RT, LS:x,y, RS:x,y or an allowed button. One unknown word
            // drops the whole line, and the next line is read.
            for (int i = 1; i < count; i++)
            {
                string word = words[i];
                string upper = word.ToUpperInvariant();
                if (upper == "LT" || upper == "LEFTTRIGGER")
                    leftTrigger = 1f;
                else if (upper == "RT" || upper == "RIGHTTRIGGER")
                    rightTrigger = 1f;
                else if (upper.StartsWith("LS:"))
                {
                    if (!TryStick(word.Substring(3), out leftStick))
                        return false;
                }
                else if (upper.StartsWith("RS:"))
                {
                    if (!TryStick(word.Substring(3), out rightStick))
                        return false;
                }
                else if (Enum.TryParse(word, true, out Buttons button) && Enum.IsDefined(button) && button < Buttons.LeftThumbstickLeft)
                    buttons |= button;
                else
                    return false;
            }
            GamePad.SetHeld(pad, new GamePadState(leftStick, rightStick, leftTrigger, rightTrigger, buttons));
            framesLeft = frames - 1;
            return true;
        }

        // One key a frame, then Enter; an upper-case letter is typed with LeftShift held.
        static void QueueText(string text)
        {
            foreach (char c in text)
            {
                Keys key = KeyOf(c);
                if (key == Keys.None)
                    continue;
                if (char.IsUpper(c))
                    Keyboard.Queue(Keys.LeftShift, key);
                else
                    Keyboard.Queue(key);
            }
            Keyboard.Queue(Keys.Enter);
        }

        static Keys KeyOf(char c)
        {
            if (c >= 'a' && c <= 'z')
                return Keys.A + (c - 'a');
            if (c >= 'A' && c <= 'Z')
                return Keys.A + (c - 'A');
            if (c >= '0' && c <= '9')
                return Keys.D0 + (c - '0');
            switch (c)
            {
                case ' ': return Keys.Space;
                case '.': return Keys.OemPeriod;
                case ',': return Keys.OemComma;
                case '-': return Keys.OemMinus;
                case '=': return Keys.OemPlus;
                case ';': return Keys.OemSemicolon;
                case '/': return Keys.OemQuestion;
                case '\'': return Keys.OemQuotes;
                case '[': return Keys.OemOpenBrackets;
                case ']': return Keys.OemCloseBrackets;
                case '\\': return Keys.OemPipe;
                case '`': return Keys.OemTilde;
                default: return Keys.None;
            }
        }

        static bool TryPad(string word, out PlayerIndex pad)
        {
            pad = PlayerIndex.One;
            if (!TryInt(word, out int number) || number < 1 || number > 4)
                return false;
            pad = (PlayerIndex)(number - 1);
            return true;
        }

        static bool TryInt(string word, out int value)
        {
            return int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        static bool TryStick(string text, out Vector2 value)
        {
            value = Vector2.Zero;
            string[] parts = text.Split(',');
            if (parts.Length != 2 ||
                !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ||
                !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                return false;
            value = new Vector2(x, y);
            return true;
        }
    }
}
