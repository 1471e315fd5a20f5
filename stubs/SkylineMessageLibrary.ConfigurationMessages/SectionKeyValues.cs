// Stand-in for the message library of the configuration service (not available here).
using System.Collections.Generic;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages
{
    /// <summary>One configuration section: its name and its key/value pairs.</summary>
    public class SectionKeyValues
    {
        public SectionKeyValues(string name, Dictionary<string, string> keyValues)
        {
            Name = name;
            KeyValues = keyValues;
        }

        public string Name { get; }

        public Dictionary<string, string> KeyValues { get; }
    }
}
