// Stand-in for the message bus library's error code registry (not available here).
using System.Collections.Concurrent;
using System.Net;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>
    /// A registered error: its category, name, message template and the HTTP status it maps to.
    /// </summary>
    public sealed class ErrorCode
    {
        private static readonly ConcurrentDictionary<string, ErrorCode> Registry = new ConcurrentDictionary<string, ErrorCode>();

        private ErrorCode(string category, string name, string message, HttpStatusCode httpStatusCode)
        {
            Category = category;
            Name = name;
            Message = message;
            HttpStatusCode = httpStatusCode;
        }

        public string Category { get; }

        public string Name { get; }

        /// <summary>The name that errors carry and that <see cref="Lookup"/> takes: Category.Name.</summary>
        public string FullName => Category + "." + Name;

        public string Message { get; }

        public HttpStatusCode HttpStatusCode { get; }

        /// <summary>Registers a code once; registering the same name again returns the first code.</summary>
        public static ErrorCode Register(string category, string name, string message, HttpStatusCode httpStatusCode)
        {
            var code = new ErrorCode(category, name, message, httpStatusCode);
            return Registry.GetOrAdd(code.FullName, code);
        }

        /// <summary>The code registered under the full name, or null.</summary>
        public static ErrorCode Lookup(string name)
        {
            return name != null && Registry.TryGetValue(name, out var code) ? code : null;
        }

        public override string ToString() => FullName;
    }
}
