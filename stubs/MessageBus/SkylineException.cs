// Stand-in for the message bus library's exception type (not available here).
using System;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>An exception that carries an <see cref="Error"/> built from its code.</summary>
    public class SkylineException : Exception
    {
        public SkylineException(string message, ErrorCode code)
            : this(message, code, null)
        {
        }

        public SkylineException(string message, ErrorCode code, Exception inner)
            : base(message, inner)
        {
            Error = new Error(code);
        }

        public Error Error { get; }
    }
}
