// Replacement for Hound.Debug.DebugCommandUI: the debug console, opened with Tab, that runs typed commands.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hound.Debug
{
    public class DebugCommandUI : DrawableGameComponent, IDebugCommandHost
    {
        class CommandInfo
        {
            public string Description;
            public DebugCommandExecute Callback;
        }

        readonly SortedDictionary<string, CommandInfo> commands = new SortedDictionary<string, CommandInfo>(StringComparer.Ordinal);
        readonly StringBuilder line = new StringBuilder();
        KeyboardState previous;
        bool open;
        SpriteBatch batch;
        SpriteFont font;

        public DebugCommandUI(Game game) : base(game)
        {
            game.Services.AddService(typeof(IDebugCommandHost), this);
            RegisterCommand("help", "Lists the commands", (host, command, arguments) =>
            {
                foreach (KeyValuePair<string, CommandInfo> pair in commands)
                    Echo(pair.Key + ": " + pair.Value.Description);
            });
        }

        public bool IsOpen
        {
            get { return open; }
        }

        public void RegisterCommand(string command, string description, DebugCommandExecute callback)
        {
            commands[command] = new CommandInfo { Description = description ?? "", Callback = callback };
        }

        public void UnregisterCommand(string command)
        {
            commands.Remove(command);
        }

        public void Echo(string text)
        {
            StandIn.WriteLine("console: " + text);
        }

        public void EchoError(string text)
        {
            StandIn.WriteLine("console: error: " + text);
        }

        /// <summary>Runs one command line: the first word names the command, the rest are its arguments.</summary>
        public void ExecuteCommand(string commandLine)
        {
            string[] words = commandLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            Echo("> " + string.Join(" ", words));
            CommandInfo info;
            if (!commands.TryGetValue(words[0], out info))
            {
                EchoError("unknown command: " + words[0]);
                return;
            }
            List<string> arguments = new List<string>(words);
            arguments.RemoveAt(0);
            try
            {
                info.Callback(this, words[0], arguments);
            }
            catch (Exception e)
            {
                EchoError(e.Message);
            }
        }

        public override void Initialize()
        {
            previous = Keyboard.GetState();
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState now = Keyboard.GetState();
            foreach (Keys key in now.GetPressedKeys())
            {
                if (previous.IsKeyDown(key))
                    continue;
                if (key == Keys.Tab)
                {
                    open = !open;
                    line.Length = 0;
                }
                else if (open)
                {
                    KeyTyped(key, now.IsKeyDown(Keys.LeftShift) || now.IsKeyDown(Keys.RightShift));
                }
            }
            previous = now;
            base.Update(gameTime);
        }

        void KeyTyped(Keys key, bool shift)
        {
            if (key == Keys.Enter)
            {
                string text = line.ToString();
                line.Length = 0;
                ExecuteCommand(text);
            }
            else if (key == Keys.Back)
            {
                if (line.Length > 0)
                    line.Length--;
            }
            else if (key == Keys.Escape)
            {
                line.Length = 0;
            }
            else
            {
                char c = KeyChar(key, shift);
                if (c != '\0')
                    line.Append(c);
            }
        }

        static char KeyChar(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z)
                return (char)((shift ? 'A' : 'a') + (key - Keys.A));
            if (key >= Keys.D0 && key <= Keys.D9)
                return (char)('0' + (key - Keys.D0));
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return (char)('0' + (key - Keys.NumPad0));
            switch (key)
            {
                case Keys.Space: return ' ';
                case Keys.OemPeriod:
                case Keys.Decimal: return '.';
                case Keys.OemMinus:
                case Keys.Subtract: return shift ? '_' : '-';
                case Keys.OemPlus: return shift ? '+' : '=';
                case Keys.Add: return '+';
                case Keys.OemComma: return ',';
                default: return '\0';
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (open)
            {
                if (batch == null)
                {
                    batch = new SpriteBatch(GraphicsDevice);
                    font = new SpriteFont();
                }
                batch.Begin();
                batch.DrawString(font, "> " + line, new Vector2(32, 32), Color.White);
                batch.End();
            }
            base.Draw(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && batch != null)
            {
                batch.Dispose();
                batch = null;
            }
            base.Dispose(disposing);
        }
    }
}
