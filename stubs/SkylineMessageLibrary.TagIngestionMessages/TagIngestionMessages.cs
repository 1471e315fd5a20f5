// Stand-in for the message library of the tag ingestion service (not available here).
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagCurrentValueMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages
{
    public class IngestedUpdates
    {
        [JsonProperty("updates")]
        public List<UpdateWithAggregatesAndMetadata> Updates { get; set; } = new List<UpdateWithAggregatesAndMetadata>();
    }

    /// <summary>Sent to every subscriber when values are written to tags.</summary>
    [Message(Name = Name)]
    public class TagNewTagsIngestedBroadcast : JsonBroadcast<IngestedUpdates>
    {
        public const string Name = "TagNewTagsIngestedBroadcast";

        public TagNewTagsIngestedBroadcast(GenericMessage message)
            : base(message)
        {
        }

        public TagNewTagsIngestedBroadcast(List<UpdateWithAggregatesAndMetadata> updates)
            : base(Name)
        {
            Body.Updates = updates;
        }

        [JsonIgnore]
        public List<UpdateWithAggregatesAndMetadata> Updates => Body.Updates;
    }

    public static class MessageExtensions
    {
        public static TagNewTagsIngestedBroadcast ToTagNewTagsIngestedBroadcast(this GenericMessage generic)
        {
            return generic.MessageName == TagNewTagsIngestedBroadcast.Name ? new TagNewTagsIngestedBroadcast(generic) : null;
        }

        public static TagInfoQueryTagsResponse ToTagInfoQueryTagsResponse(this GenericMessage generic)
        {
            return generic.MessageName == TagInfoQueryTagsResponse.Name ? new TagInfoQueryTagsResponse(generic) : null;
        }

        public static TagCvQueryCurrentValuesByPathResponse ToTagCvQueryCurrentValuesByPathResponse(this GenericMessage generic)
        {
            return generic.MessageName == TagCvQueryCurrentValuesByPathResponse.Name ? new TagCvQueryCurrentValuesByPathResponse(generic) : null;
        }
    }
}
