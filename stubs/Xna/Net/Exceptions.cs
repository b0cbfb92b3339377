// Stand-in for the XNA 3.1 network exceptions (NetworkException and the join and no-network ones).
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkException : Exception
    {
        public NetworkException() { }
        public NetworkException(string message) : base(message) { }
        public NetworkException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class NetworkNotAvailableException : NetworkException
    {
        public NetworkNotAvailableException() { }
        public NetworkNotAvailableException(string message) : base(message) { }
        public NetworkNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class NetworkSessionJoinException : NetworkException
    {
        public NetworkSessionJoinException() { }
        public NetworkSessionJoinException(string message) : base(message) { }
        public NetworkSessionJoinException(string message, Exception innerException) : base(message, innerException) { }

        public NetworkSessionJoinException(string message, NetworkSessionJoinError joinError)
            : base(message)
        {
            JoinError = joinError;
        }

        public NetworkSessionJoinError JoinError { get; private set; }
    }
}
