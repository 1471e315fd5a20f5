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

            // Greedy matching that goes back to the last * on a mismatch; no regex is built, since
            // the rule cache calls this for every rule and every ingested tag.
            int p = 0, v = 0, star = -1, resume = 0;
            while (v < value.Length)
            {
                if (p < pattern.Length && pattern[p] == '*')
                {
                    star = p++;
                    resume = v;
                }
                else if (p < pattern.Length && pattern[p] == value[v])
                {
                    p++;
                    v++;
                }
                else if (star >= 0)
                {
                    p = star + 1;
                    v = ++resume;
                }
                else
                {
                    return false;
                }
            }

            while (p < pattern.Length && pattern[p] == '*')
            {
                p++;
            }

            return p == pattern.Length;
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
