// Stand-in for the Skyline utilities library (not available here).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    public static class RegexUtility
    {
        private static readonly Regex Placeholder = new Regex("<([^<>]+)>");

        /// <summary>True when the literal value matches the pattern, where * matches any text.</summary>
        public static bool IsWildcardQueryMatch(string pattern, string value)
        {
            if (pattern == null || value == null)
            {
                return false;
            }

            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(value, regex, RegexOptions.Singleline);
        }

        /// <summary>Replaces each &lt;key&gt; with its value (keys ignore case); unknown keys stay.</summary>
        public static string ExpandTemplatedString(string template, Dictionary<string, string> values)
        {
            if (string.IsNullOrEmpty(template))
            {
                return string.Empty;
            }

            var lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in values)
            {
                lookup.TryAdd(pair.Key, pair.Value);
            }

            return Placeholder.Replace(template, match =>
                lookup.TryGetValue(match.Groups[1].Value, out var value) ? value : match.Value);
        }
    }
}
