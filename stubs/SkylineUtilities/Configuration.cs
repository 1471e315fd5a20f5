// Stand-in for the configuration service and the Skyline utilities library (not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>The Skyline config and data directories: SKYLINE_CONFIG_DIR and SKYLINE_DATA_DIR, else Config and Data here.</summary>
    public static class SkylinePathConstants
    {
        public static string ConfigDirectory => FromEnvironment("SKYLINE_CONFIG_DIR", "Config");

        public static string DataDirectory => FromEnvironment("SKYLINE_DATA_DIR", "Data");

        private static string FromEnvironment(string variable, string defaultName)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return Path.GetFullPath(string.IsNullOrEmpty(value) ? Path.Combine(Directory.GetCurrentDirectory(), defaultName) : value);
        }
    }

    public static class ConfigurationManagerService
    {
        /// <summary>The sections that exist among Config/&lt;Section&gt;.json, each a flat JSON object.</summary>
        public static List<SectionKeyValues> ReadSections(IEnumerable<string> sectionNames)
        {
            var sections = new List<SectionKeyValues>();
            foreach (var name in sectionNames)
            {
                var path = Path.Combine(SkylinePathConstants.ConfigDirectory, name + ".json");
                if (File.Exists(path))
                {
                    var values = JObject.Parse(File.ReadAllText(path)).Properties()
                        .ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString());
                    sections.Add(new SectionKeyValues(name, values));
                }
            }

            return sections;
        }

        /// <summary>The key/value pairs of the named section, or null.</summary>
        public static Dictionary<string, string> GetSection(List<SectionKeyValues> sections, string sectionName)
        {
            return sections?.FirstOrDefault(s => s.Name == sectionName)?.KeyValues;
        }

        /// <summary>The value of a key, or null.</summary>
        public static string GetValue(Dictionary<string, string> section, string key)
        {
            return section != null && section.TryGetValue(key, out var value) ? value : null;
        }
    }

    public class ServiceSettings
    {
        private readonly Dictionary<string, string> _section;

        public ServiceSettings(Dictionary<string, string> section)
        {
            _section = section;
        }

        /// <summary>The setting converted to T, or the default when it is missing or invalid.</summary>
        public T GetSettingOrDefault<T>(string key, T defaultValue)
        {
            var value = ConfigurationManagerService.GetValue(_section, key);
            try
            {
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }
    }
}
