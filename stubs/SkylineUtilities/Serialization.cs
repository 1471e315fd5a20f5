// Stand-in for the Skyline utilities library's JSON conventions (not available here).
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    public static class Serialization
    {
        /// <summary>The converters of Skyline JSON files: enums by their EnumMember names.</summary>
        public static IList<JsonConverter> DefaultConverters => new List<JsonConverter> { new StringEnumConverter() };
    }

    /// <summary>camelCase member names; dictionary keys are kept as they are.</summary>
    public class SkylineCamelCasePropertyNamesContractResolver : DefaultContractResolver
    {
        public SkylineCamelCasePropertyNamesContractResolver()
        {
            NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false, OverrideSpecifiedNames = true };
        }
    }
}
