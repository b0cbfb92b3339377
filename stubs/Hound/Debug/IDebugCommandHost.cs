// Replacement for Hound.Debug.IDebugCommandHost and its command delegate: the debug console's command registry.
using System.Collections.Generic;

namespace Hound.Debug
{
    public delegate void DebugCommandExecute(IDebugCommandHost host, string command, IList<string> arguments);

    public interface IDebugCommandHost
    {
        void RegisterCommand(string command, string description, DebugCommandExecute callback);

        void UnregisterCommand(string command);

        void Echo(string text);

        void EchoError(string text);
    }
}
