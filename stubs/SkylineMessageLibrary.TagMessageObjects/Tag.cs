// Stand-in for the message library of the tag services (not available here).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects
{
    /// <summary>A tag's metadata. Two tags are the same tag when path and workspace are equal.</summary>
    public class Tag : IEquatable<Tag>
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("type")]
        public DataType Type { get; set; }

        [JsonProperty("workspace")]
        public string Workspace { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

        public bool Equals(Tag other) => other != null && Path == other.Path && Workspace == other.Workspace;

        public override bool Equals(object obj) => Equals(obj as Tag);

        public override int GetHashCode() => HashCode.Combine(Path, Workspace);
    }

    public class TimestampedValueWithAggregate
    {
        [JsonProperty("value")]
        public TypedValue Value { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>Aggregates kept by the tag service (for example min, max, mean, count).</summary>
        [JsonProperty("aggregates")]
        public Dictionary<string, string> Aggregates { get; set; }
    }

    /// <summary>One tag and the values newly written to it.</summary>
    public class UpdateWithAggregatesAndMetadata
    {
        [JsonProperty("tag")]
        public Tag Tag { get; set; }

        [JsonProperty("updates")]
        public List<TimestampedValueWithAggregate> Updates { get; set; } = new List<TimestampedValueWithAggregate>();
    }
}
