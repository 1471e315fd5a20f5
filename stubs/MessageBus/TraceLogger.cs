// Stand-in for the message bus library's trace logger (not available here).
using System;
using System.Globalization;
using System.Linq;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>A switchable log channel. Channels named in SKYLINE_TRACEPOINTS (or "*") are on.</summary>
    public sealed class TracePoint
    {
        internal TracePoint(string name)
        {
            Name = name;
            var enabled = (Environment.GetEnvironmentVariable("SKYLINE_TRACEPOINTS") ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Enabled = enabled.Contains("*") || enabled.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        public string Name { get; }

        public bool Enabled { get; }
    }

    /// <summary>Writes log lines of one service to standard output.</summary>
    public class TraceLogger : ITraceLogger
    {
        private static readonly object WriteLock = new object();
        private readonly string _source;

        public TraceLogger(string source)
        {
            _source = source;
        }

        public void Error(string message) => Write("ERROR", message);

        public void Error(string format, params object[] args) => Write("ERROR", string.Format(CultureInfo.InvariantCulture, format, args));

        public void Info(string message) => Write("INFO", message);

        public void Log(TracePoint tracePoint, string message)
        {
            if (tracePoint.Enabled)
            {
                Write(tracePoint.Name, message);
            }
        }

        public TracePoint MakeTracePoint(string name) => new TracePoint(name);

        private void Write(string level, string message)
        {
            lock (WriteLock)
            {
                Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss.fff} [{_source}] {level}: {message}");
            }
        }
    }
}
