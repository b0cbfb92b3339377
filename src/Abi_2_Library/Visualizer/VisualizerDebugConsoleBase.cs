/*
 * Keeps a table of debug modes and registers console commands with the IDebugCommandHost found in
 * the game's services, remembering each name so Dispose can unregister them all. The host is
 * looked up anew on every use, and while none exists registration is skipped.
 * CommandExecute_DebugMode and the CommandExecute_To* parsers take the host's callback arguments.
 * The parsers write a valid first argument through a ref parameter and echo it, or else echo help
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Hound.Debug;

namespace Abi_2_Library.Visualizer
{
    /// <summary>
    /// Base of the visualizers' debug consoles: debug modes switched with the "dm" command, and commands
    /// that set parameters, through the debug command host service.
    /// </summary>
    public abstract class VisualizerDebugConsoleBase : IDisposable
    {
        /// <summary>Runs when its debug mode becomes the current one.</summary>
        public delegate void DebugModeFunc();

        class Mode
        {
            public int Id;
            public string Name;
            public string ShortName;
            public DebugModeFunc Func;
        }

        readonly Game game;
        /// <summary>
        /// Modes in the order added; lookup by name takes the first match, so a later mode sharing
        /// a name or short name with an earlier one cannot be chosen by that name.
        /// </summary>
        readonly List<Mode> modes = new List<Mode>();
        /// <summary>
        /// Names registered through this console, each held once, so UnregisterCommandAll removes
        /// these and no others.
        /// </summary>
        readonly List<string> registered = new List<string>();

        protected VisualizerDebugConsoleBase(Game game, int initialDebugMode)
        {
            this.game = game;
            // Set without running any mode's function or checking it against the added modes; if
            // it matches no Id, the dm listing marks no entry.
            DebugMode = initialDebugMode;
        }

        /// <summary>The current debug mode's number.</summary>
        public int DebugMode { get; private set; }

        /// <summary>The command host service; null when none is registered (then commands do nothing).</summary>
        protected IDebugCommandHost Host
        {
            // Fetched on every access, so a host added to the services later is picked up and a
            // removed one stops being used.
            get { return game.Services.GetService(typeof(IDebugCommandHost)) as IDebugCommandHost; }
        }

        protected void AddDebugMode(int mode, string name, string shortName, DebugModeFunc func)
        {
            // No check for duplicate Ids or names; the function runs only when dm selects this
            // mode.
            modes.Add(new Mode { Id = mode, Name = name, ShortName = shortName, Func = func });
        }

        protected void RegisterCommand(string command, string description, DebugCommandExecute execute)
        {
            IDebugCommandHost host = Host;
            // With no host the name is not recorded either, so a later call made once a host
            // exists registers it as new.
            if (host == null)
                return;
            // Registering a name again replaces the earlier callback through
            // unregister-then-register, and the list still holds the name once.
            if (registered.Contains(command))
                host.UnregisterCommand(command);
            else
                registered.Add(command);
            host.RegisterCommand(command, description, execute);
        }

        /// <summary>Removes every command this console registered.</summary>
        protected void UnregisterCommandAll()
        {
            IDebugCommandHost host = Host;
            if (host != null)
                foreach (string command in registered)
                    host.UnregisterCommand(command);
            // Cleared even when there is no host, so names registered with a host that has since
            // gone are forgotten without being unregistered from it.
            registered.Clear();
        }

        /// <summary>"dm [mode]": switches to the mode (by name or short name) and runs its function; without a mode, lists the modes.</summary>
        protected void CommandExecute_DebugMode(IDebugCommandHost host, string command, IList<string> arguments)
        {
            // With no argument it echoes the usage and one line per mode, the current one prefixed
            // by an asterisk, such as "  * w: Wave" when that mode's Id equals DebugMode.
            if (arguments == null || arguments.Count == 0)
            {
                host.Echo(command + " [mode]");
                foreach (Mode m in modes)
                    host.Echo((m.Id == DebugMode ? "  * " : "    ") + m.ShortName + ": " + m.Name);
                return;
            }
            string wanted = arguments[0];
            // Case-insensitive against the short name or the full name, so "WAVE" selects a mode
            // named "wave".
            Mode mode = modes.Find(m => string.Equals(m.ShortName, wanted, StringComparison.OrdinalIgnoreCase)
                || string.Equals(m.Name, wanted, StringComparison.OrdinalIgnoreCase));
            if (mode == null)
            {
                host.EchoError("unknown debug mode: " + wanted);
                return;
            }
            // DebugMode changes before the function runs, so the function sees the new mode;
            // choosing the current mode again still reruns its function.
            DebugMode = mode.Id;
            host.Echo("Debug mode: " + mode.Name);
            if (mode.Func != null)
                mode.Func();
        }

        /// <summary>Parses the first argument into value and echoes it; with no or a wrong argument echoes the help lines.</summary>
        protected void CommandExecute_ToFloat(IDebugCommandHost host, string command, IList<string> arguments,
            string name, string[] help, ref float value)
        {
            float parsed;
            // Invariant culture, so "0.5" gives 0.5 on any system locale, "1e3" gives 1000, and
            // "0,5" fails; on failure value keeps its old value.
            if (arguments == null || arguments.Count < 1
                || !float.TryParse(arguments[0], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                EchoHelp(host, help);
                return;
            }
            // Only the first argument is used; any further ones are ignored.
            value = parsed;
            host.Echo(name + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        protected void CommandExecute_ToInt(IDebugCommandHost host, string command, IList<string> arguments,
            string name, string[] help, ref int value)
        {
            int parsed;
            // NumberStyles.Integer allows a sign and surrounding white space but no decimal point,
            // so "12.0" fails and echoes the help lines.
            if (arguments == null || arguments.Count < 1
                || !int.TryParse(arguments[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                EchoHelp(host, help);
                return;
            }
            value = parsed;
            host.Echo(name + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>As CommandExecute_ToFloat, for true/false (also 1/0, on/off).</summary>
        protected void CommandExecute_ToBool(IDebugCommandHost host, string command, IList<string> arguments,
            string name, string[] help, ref bool value)
        {
            bool parsed;
            if (arguments == null || arguments.Count < 1 || !TryParseBool(arguments[0], out parsed))
            {
                EchoHelp(host, help);
                return;
            }
            value = parsed;
            host.Echo(name + " = " + (value ? "true" : "false"));
        }

        static bool TryParseBool(string text, out bool value)
        {
            // Trimmed and lowercased with invariant rules, so " ON " and "True" both give true;
            // other text such as "yes" fails and shows help.
            switch (text.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "on": value = true; return true;
                case "false": case "0": case "off": value = false; return true;
                default: value = false; return false;
            }
        }

        static void EchoHelp(IDebugCommandHost host, string[] help)
        {
            // With a null help array a bad argument echoes nothing at all.
            if (help == null)
                return;
            foreach (string line in help)
                host.Echo(line);
        }

        public void Dispose()
        {
            // Only the commands are removed; the mode table stays. A second call does nothing,
            // since the list is empty after the first.
            UnregisterCommandAll();
        }
    }
}
