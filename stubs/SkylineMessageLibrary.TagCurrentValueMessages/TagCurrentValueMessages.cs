// Stand-in for the message library of the tag current-value service (not available here).
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagCurrentValueMessages
{
    public class CurrentValueQuery
    {
        [JsonProperty("paths")]
        public List<string> Paths { get; set; }

        [JsonProperty("includeAggregates")]
        public bool IncludeAggregates { get; set; }

        [JsonProperty("workspace")]
        public string Workspace { get; set; }
    }

    [Message(Name = Name)]
    public class TagCvQueryCurrentValuesByPathRequest : JsonRequest<CurrentValueQuery>
    {
        public const string Name = "TagCvQueryCurrentValuesByPathRequest";

        public TagCvQueryCurrentValuesByPathRequest(GenericMessage message)
            : base(message)
        {
        }

        public TagCvQueryCurrentValuesByPathRequest(List<string> paths, bool includeAggregates, string workspace)
            : base(Name, TagInfoQueryTagsRequest.RoutingParam)
        {
            Body.Paths = paths;
            Body.IncludeAggregates = includeAggregates;
            Body.Workspace = workspace;
        }
    }

    public class TimestampedValue
    {
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("value")]
        public TypedValue Value { get; set; }
    }

    public class TagCurrentValue
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("aggregates")]
        public Dictionary<string, string> Aggregates { get; set; }

        [JsonProperty("current")]
        public TimestampedValue Current { get; set; }
    }

    public class CurrentValues
    {
        [JsonProperty("values")]
        public List<TagCurrentValue> Values { get; set; } = new List<TagCurrentValue>();
    }

    [Message(Name = Name)]
    public class TagCvQueryCurrentValuesByPathResponse : JsonResponse<CurrentValues>
    {
        public const string Name = "TagCvQueryCurrentValuesByPathResponse";

        public TagCvQueryCurrentValuesByPathResponse(GenericMessage message)
            : base(message)
        {
        }

        public TagCvQueryCurrentValuesByPathResponse(IRoutingSource request, List<TagCurrentValue> values)
            : base(Name, request)
        {
            Body.Values = values;
        }

        [JsonIgnore]
        public List<TagCurrentValue> Values => Body.Values;
    }

    public static class MessageExtensions
    {
        public static TagCvQueryCurrentValuesByPathRequest ToTagCvQueryCurrentValuesByPathRequest(this GenericMessage generic)
        {
            return generic.MessageName == TagCvQueryCurrentValuesByPathRequest.Name ? new TagCvQueryCurrentValuesByPathRequest(generic) : null;
        }
    }
}
