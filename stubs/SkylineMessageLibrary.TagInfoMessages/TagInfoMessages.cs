// Stand-in for the message library of the tag service (not available here).
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages
{
    public class TagQuery
    {
        /// <summary>Paths to match; * is a wildcard.</summary>
        [JsonProperty("paths")]
        public List<string> Paths { get; set; }

        /// <summary>Keywords a tag must all have; null for any.</summary>
        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

        /// <summary>Properties a tag must all have; null for any.</summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("skip")]
        public int Skip { get; set; }

        [JsonProperty("take")]
        public int Take { get; set; }

        /// <summary>Order by path, descending instead of ascending.</summary>
        [JsonProperty("descending")]
        public bool Descending { get; set; }

        [JsonProperty("workspaces")]
        public List<string> Workspaces { get; set; }
    }

    [Message(Name = Name)]
    public class TagInfoQueryTagsRequest : JsonRequest<TagQuery>
    {
        public const string Name = "TagInfoQueryTagsRequest";
        public const string RoutingParam = "Tags";

        public TagInfoQueryTagsRequest(GenericMessage message)
            : base(message)
        {
        }

        public TagInfoQueryTagsRequest(List<string> paths, List<string> keywords, Dictionary<string, string> properties, int skip, int take, bool descending, List<string> workspaces)
            : base(Name, RoutingParam)
        {
            Body.Paths = paths;
            Body.Keywords = keywords;
            Body.Properties = properties;
            Body.Skip = skip;
            Body.Take = take;
            Body.Descending = descending;
            Body.Workspaces = workspaces;
        }
    }

    public class TagPage
    {
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }

    [Message(Name = Name)]
    public class TagInfoQueryTagsResponse : JsonResponse<TagPage>
    {
        public const string Name = "TagInfoQueryTagsResponse";

        public TagInfoQueryTagsResponse(GenericMessage message)
            : base(message)
        {
        }

        public TagInfoQueryTagsResponse(IRoutingSource request, List<Tag> tags, int totalCount)
            : base(Name, request)
        {
            Body.Tags = tags;
            Body.TotalCount = totalCount;
        }

        [JsonIgnore]
        public List<Tag> Tags => Body.Tags;

        [JsonIgnore]
        public int TotalCount => Body.TotalCount;
    }

    public static class MessageExtensions
    {
        public static TagInfoQueryTagsRequest ToTagInfoQueryTagsRequest(this GenericMessage generic)
        {
            return generic.MessageName == TagInfoQueryTagsRequest.Name ? new TagInfoQueryTagsRequest(generic) : null;
        }
    }
}
