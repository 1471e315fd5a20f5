// Stand-in for the message bus library's converter to the JSON form LabVIEW clients use (not available here).
using System;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.MessageBus.JsonConverters
{
    /// <summary>
    /// Reads and writes message bodies in LabVIEW's form: enums (flags too) as their numbers, and
    /// members that are null left out; LabVIEW fills a missing member with its default.
    /// </summary>
    public class LabviewJsonConverter : JsonConverter
    {
        private static readonly JsonSerializer Labview = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });

        public static LabviewJsonConverter Instance { get; } = new LabviewJsonConverter();

        /// <summary>Message bodies: classes other than strings.</summary>
        public override bool CanConvert(Type objectType) => objectType.IsClass && objectType != typeof(string);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Labview.Deserialize(reader, objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Labview.Serialize(writer, value);
        }
    }
}
