// Stand-in for the Skyline utilities library (not available here).
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    public static class EnumExtensions
    {
        /// <summary>The [EnumMember] text of an enum value, or its name when it has none.</summary>
        public static string GetEnumMemberValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? value.ToString();
        }
    }
}
