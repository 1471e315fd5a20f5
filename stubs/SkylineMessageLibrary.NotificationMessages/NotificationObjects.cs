// Stand-in for the message library of the notification service (not available here).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.NotificationMessages
{
    public class NotificationStrategy
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("notificationConfigurations")]
        public List<NotificationConfiguration> NotificationConfigurations { get; set; } = new List<NotificationConfiguration>();
    }

    /// <summary>An address group and a message template, each embedded or named by id.</summary>
    public class NotificationConfiguration
    {
        [JsonProperty("addressGroupId")]
        public string AddressGroupId { get; set; }

        [JsonProperty("addressGroup")]
        public AddressGroup AddressGroup { get; set; }

        [JsonProperty("messageTemplateId")]
        public string MessageTemplateId { get; set; }

        [JsonProperty("messageTemplate")]
        public MessageTemplate MessageTemplate { get; set; }
    }

    public class AddressGroup
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("interpretingServiceName")]
        public string InterpretingServiceName { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>Addresses by field, e.g. toAddresses.</summary>
        [JsonProperty("fields")]
        public Dictionary<string, List<string>> Fields { get; set; }
    }

    public class MessageTemplate
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("interpretingServiceName")]
        public string InterpretingServiceName { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>Template texts by field, e.g. subjectTemplate and bodyTemplate.</summary>
        [JsonProperty("fields")]
        public Dictionary<string, string> Fields { get; set; }
    }
}
