// Stand-in for the Skyline utilities library (not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.SkylineUtilities.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace NationalInstruments.Skyline.SkylineUtilities.Http
{
    /// <summary>Reads an <see cref="IHasFieldStatus"/> and records for each property whether the JSON named it.</summary>
    public class OptionalFieldJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(IHasFieldStatus).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var target = (IHasFieldStatus)(existingValue ?? Activator.CreateInstance(objectType));
            serializer.Populate(json.CreateReader(), target);

            var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(objectType);
            target.FieldStatus = contract.Properties
                .Where(p => p.UnderlyingName != nameof(IHasFieldStatus.FieldStatus))
                .ToDictionary(
                    p => p.UnderlyingName,
                    p => json.Property(p.PropertyName, StringComparison.OrdinalIgnoreCase) == null
                        ? FieldDeserializationStatus.NotSpecified
                        : FieldDeserializationStatus.Specified);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
