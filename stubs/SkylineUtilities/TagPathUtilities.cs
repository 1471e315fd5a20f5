// Stand-in for the Skyline utilities library (not available here).
using System.Collections.Generic;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    public static class TagPathUtilities
    {
        /// <summary>The system (minion) id a tag path starts with: the text before its first dot.</summary>
        public static string GetMinionIdFromTagPath(this string tagPath)
        {
            var dot = tagPath?.IndexOf('.') ?? -1;
            return dot > 0 ? tagPath.Substring(0, dot) : string.Empty;
        }

        /// <summary>True when some path matches both patterns, where * matches any text.</summary>
        public static bool Intersects(string pattern1, string pattern2)
        {
            return Intersects(pattern1, 0, pattern2, 0, new Dictionary<(int, int), bool>());
        }

        private static bool Intersects(string a, int i, string b, int j, Dictionary<(int, int), bool> memo)
        {
            if (memo.TryGetValue((i, j), out var known))
            {
                return known;
            }

            bool result;
            if (i < a.Length && a[i] == '*')
            {
                result = Intersects(a, i + 1, b, j, memo) || (j < b.Length && Intersects(a, i, b, j + 1, memo));
            }
            else if (j < b.Length && b[j] == '*')
            {
                result = Intersects(a, i, b, j + 1, memo) || (i < a.Length && Intersects(a, i + 1, b, j, memo));
            }
            else if (i < a.Length && j < b.Length)
            {
                result = a[i] == b[j] && Intersects(a, i + 1, b, j + 1, memo);
            }
            else
            {
                result = i == a.Length && j == b.Length;
            }

            memo[(i, j)] = result;
            return result;
        }
    }

    public static class TagConstants
    {
        /// <summary>The resource type of tags in alarm instances.</summary>
        public const string ResourceType = "tag";
    }
}
