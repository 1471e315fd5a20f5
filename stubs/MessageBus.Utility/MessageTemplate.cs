// Stand-in for the message bus library's utilities (not available here).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NationalInstruments.Skyline.MessageBus.Utility
{
    /// <summary>Fills {0}, {1}, ... in an error message; placeholders without an argument stay.</summary>
    public static class MessageTemplate
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\d+)\}");

        public static string Fill(string template, IReadOnlyList<string> args)
        {
            return Placeholder.Replace(template ?? string.Empty, match =>
            {
                var index = int.Parse(match.Groups[1].Value);
                return index < args.Count ? args[index] : match.Value;
            });
        }
    }
}
