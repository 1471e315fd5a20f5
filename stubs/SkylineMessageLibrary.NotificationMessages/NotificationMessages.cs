// Stand-in for the message library of the notification service (not available here).
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.NotificationMessages
{
    public static class NotificationServiceNames
    {
        public const string RoutingParam = "Notification";
    }

    public class IdsQuery
    {
        /// <summary>The ids wanted; null or empty for all.</summary>
        [JsonProperty("ids")]
        public List<string> Ids { get; set; }
    }

    public class StrategiesQuery : IdsQuery
    {
        /// <summary>Whether configurations carry their address groups and templates embedded.</summary>
        [JsonProperty("expandConfigurations")]
        public bool ExpandConfigurations { get; set; }
    }

    public class StrategyList
    {
        [JsonProperty("notificationStrategies")]
        public List<NotificationStrategy> NotificationStrategies { get; set; } = new List<NotificationStrategy>();
    }

    public class AddressGroupList
    {
        [JsonProperty("addressGroups")]
        public List<AddressGroup> AddressGroups { get; set; } = new List<AddressGroup>();
    }

    public class MessageTemplateList
    {
        [JsonProperty("messageTemplates")]
        public List<MessageTemplate> MessageTemplates { get; set; } = new List<MessageTemplate>();
    }

    public class AddressGroupBody
    {
        [JsonProperty("addressGroup")]
        public AddressGroup AddressGroup { get; set; }
    }

    public class MessageTemplateBody
    {
        [JsonProperty("messageTemplate")]
        public MessageTemplate MessageTemplate { get; set; }
    }

    public class StrategyBody
    {
        [JsonProperty("notificationStrategy")]
        public NotificationStrategy NotificationStrategy { get; set; }
    }

    [Message(Name = Name)]
    public class NotificationGetNotificationStrategiesRequest : JsonRequest<StrategiesQuery>
    {
        public const string Name = "NotificationGetNotificationStrategiesRequest";

        public NotificationGetNotificationStrategiesRequest(GenericMessage message)
            : base(message)
        {
        }

        public NotificationGetNotificationStrategiesRequest(List<string> ids, bool expandConfigurations)
            : base(Name, NotificationServiceNames.RoutingParam)
        {
            Body.Ids = ids;
            Body.ExpandConfigurations = expandConfigurations;
        }
    }

    [Message(Name = Name)]
    public class NotificationGetNotificationStrategiesResponse : JsonResponse<StrategyList>
    {
        public const string Name = "NotificationGetNotificationStrategiesResponse";

        public NotificationGetNotificationStrategiesResponse(GenericMessage message)
            : base(message)
        {
        }

        public NotificationGetNotificationStrategiesResponse(IRoutingSource request, List<NotificationStrategy> notificationStrategies, Error error = null)
            : base(Name, request)
        {
            Body.NotificationStrategies = notificationStrategies;
            Error = error;
        }

        [JsonIgnore]
        public IEnumerable<NotificationStrategy> NotificationStrategies => Body.NotificationStrategies;
    }

    [Message(Name = Name)]
    public class NotificationGetAddressGroupsRequest : JsonRequest<IdsQuery>
    {
        public const string Name = "NotificationGetAddressGroupsRequest";

        public NotificationGetAddressGroupsRequest(GenericMessage message)
            : base(message)
        {
        }

        public NotificationGetAddressGroupsRequest(List<string> ids)
            : base(Name, NotificationServiceNames.RoutingParam)
        {
            Body.Ids = ids;
        }
    }

    [Message(Name = Name)]
    public class NotificationGetAddressGroupsResponse : JsonResponse<AddressGroupList>
    {
        public const string Name = "NotificationGetAddressGroupsResponse";

        public NotificationGetAddressGroupsResponse(GenericMessage message)
            : base(message)
        {
        }

        public NotificationGetAddressGroupsResponse(IRoutingSource request, List<AddressGroup> addressGroups, Error error = null)
            : base(Name, request)
        {
            Body.AddressGroups = addressGroups;
            Error = error;
        }

        [JsonIgnore]
        public IEnumerable<AddressGroup> AddressGroups => Body.AddressGroups;
    }

    [Message(Name = Name)]
    public class NotificationGetMessageTemplatesRequest : JsonRequest<IdsQuery>
    {
        public const string Name = "NotificationGetMessageTemplatesRequest";

        public NotificationGetMessageTemplatesRequest(GenericMessage message)
            : base(message)
        {
        }

        public NotificationGetMessageTemplatesRequest(List<string> ids)
            : base(Name, NotificationServiceNames.RoutingParam)
        {
            Body.Ids = ids;
        }
    }

    [Message(Name = Name)]
    public class NotificationGetMessageTemplatesResponse : JsonResponse<MessageTemplateList>
    {
        public const string Name = "NotificationGetMessageTemplatesResponse";

        public NotificationGetMessageTemplatesResponse(GenericMessage message)
            : base(message)
        {
        }

        public NotificationGetMessageTemplatesResponse(IRoutingSource request, List<MessageTemplate> messageTemplates, Error error = null)
            : base(Name, request)
        {
            Body.MessageTemplates = messageTemplates;
            Error = error;
        }

        [JsonIgnore]
        public IEnumerable<MessageTemplate> MessageTemplates => Body.MessageTemplates;
    }

    [Message(Name = Name)]
    public class NotificationCreateAddressGroupRequest : JsonRequest<AddressGroupBody>
    {
        public const string Name = "NotificationCreateAddressGroupRequest";

        public NotificationCreateAddressGroupRequest(GenericMessage message)
            : base(message)
        {
        }

        public NotificationCreateAddressGroupRequest(AddressGroup addressGroup)
            : base(Name, NotificationServiceNames.RoutingParam)
        {
            Body.AddressGroup = addressGroup;
        }
    }

    [Message(Name = Name)]
    public class NotificationCreateAddressGroupResponse : JsonResponse<AddressGroupBody>
    {
        public const string Name = "NotificationCreateAddressGroupResponse";

        public NotificationCreateAddressGroupResponse(GenericMessage message)
            : base(message)
        {
        }

        public NotificationCreateAddressGroupResponse(IRoutingSource request, AddressGroup addressGroup, Error error = null)
            : base(Name, request)
        {
            Body.AddressGroup = addressGroup;
            Error = error;
        }

        [JsonIgnore]
        public AddressGroup AddressGroup => Body.AddressGroup;
    }

    [Message(Name = Name)]
    public class NotificationCreateMessageTemplateRequest : JsonRequest<MessageTemplateBody>
    {
        public const string Name = "NotificationCreateMessageTemplateRequest";

        public NotificationCreateMessageTemplateRequest(GenericMessage message)
            : base(message)
        {
        }

        public NotificationCreateMessageTemplateRequest(MessageTemplate messageTemplate)
            : base(Name, NotificationServiceNames.RoutingParam)
        {
            Body.MessageTemplate = messageTemplate;
        }
    }

    [Message(Name = Name)]
    public class NotificationCreateMessageTemplateResponse : JsonResponse<MessageTemplateBody>
    {
        public const string Name = "NotificationCreateMessageTemplateResponse";

        public NotificationCreateMessageTemplateResponse(GenericMessage message)
            : base(message)
        {
        }

        public NotificationCreateMessageTemplateResponse(IRoutingSource request, MessageTemplate messageTemplate, Error error = null)
            : base(Name, request)
        {
            Body.MessageTemplate = messageTemplate;
            Error = error;
        }

        [JsonIgnore]
        public MessageTemplate MessageTemplate => Body.MessageTemplate;
    }

    [Message(Name = Name)]
    public class NotificationCreateNotificationStrategyRequest : JsonRequest<StrategyBody>
    {
        public const string Name = "NotificationCreateNotificationStrategyRequest";

        public NotificationCreateNotificationStrategyRequest(GenericMessage message)
            : base(message)
        {
        }

        public NotificationCreateNotificationStrategyRequest(NotificationStrategy notificationStrategy)
            : base(Name, NotificationServiceNames.RoutingParam)
        {
            Body.NotificationStrategy = notificationStrategy;
        }
    }

    [Message(Name = Name)]
    public class NotificationCreateNotificationStrategyResponse : JsonResponse<StrategyBody>
    {
        public const string Name = "NotificationCreateNotificationStrategyResponse";

        public NotificationCreateNotificationStrategyResponse(GenericMessage message)
            : base(message)
        {
        }

        public NotificationCreateNotificationStrategyResponse(IRoutingSource request, NotificationStrategy notificationStrategy, Error error = null)
            : base(Name, request)
        {
            Body.NotificationStrategy = notificationStrategy;
            Error = error;
        }

        [JsonIgnore]
        public NotificationStrategy NotificationStrategy => Body.NotificationStrategy;
    }

    public static class MessageExtensions
    {
        public static NotificationGetNotificationStrategiesRequest ToNotificationGetNotificationStrategiesRequest(this GenericMessage generic)
        {
            return generic.MessageName == NotificationGetNotificationStrategiesRequest.Name ? new NotificationGetNotificationStrategiesRequest(generic) : null;
        }

        public static NotificationGetNotificationStrategiesResponse ToNotificationGetNotificationStrategiesResponse(this GenericMessage generic)
        {
            return generic.MessageName == NotificationGetNotificationStrategiesResponse.Name ? new NotificationGetNotificationStrategiesResponse(generic) : null;
        }

        public static NotificationGetAddressGroupsRequest ToNotificationGetAddressGroupsRequest(this GenericMessage generic)
        {
            return generic.MessageName == NotificationGetAddressGroupsRequest.Name ? new NotificationGetAddressGroupsRequest(generic) : null;
        }

        public static NotificationGetAddressGroupsResponse ToNotificationGetAddressGroupsResponse(this GenericMessage generic)
        {
            return generic.MessageName == NotificationGetAddressGroupsResponse.Name ? new NotificationGetAddressGroupsResponse(generic) : null;
        }

        public static NotificationGetMessageTemplatesRequest ToNotificationGetMessageTemplatesRequest(this GenericMessage generic)
        {
            return generic.MessageName == NotificationGetMessageTemplatesRequest.Name ? new NotificationGetMessageTemplatesRequest(generic) : null;
        }

        public static NotificationGetMessageTemplatesResponse ToNotificationGetMessageTemplatesResponse(this GenericMessage generic)
        {
            return generic.MessageName == NotificationGetMessageTemplatesResponse.Name ? new NotificationGetMessageTemplatesResponse(generic) : null;
        }

        public static NotificationCreateAddressGroupRequest ToNotificationCreateAddressGroupRequest(this GenericMessage generic)
        {
            return generic.MessageName == NotificationCreateAddressGroupRequest.Name ? new NotificationCreateAddressGroupRequest(generic) : null;
        }

        public static NotificationCreateAddressGroupResponse ToNotificationCreateAddressGroupResponse(this GenericMessage generic)
        {
            return generic.MessageName == NotificationCreateAddressGroupResponse.Name ? new NotificationCreateAddressGroupResponse(generic) : null;
        }

        public static NotificationCreateMessageTemplateRequest ToNotificationCreateMessageTemplateRequest(this GenericMessage generic)
        {
            return generic.MessageName == NotificationCreateMessageTemplateRequest.Name ? new NotificationCreateMessageTemplateRequest(generic) : null;
        }

        public static NotificationCreateMessageTemplateResponse ToNotificationCreateMessageTemplateResponse(this GenericMessage generic)
        {
            return generic.MessageName == NotificationCreateMessageTemplateResponse.Name ? new NotificationCreateMessageTemplateResponse(generic) : null;
        }

        public static NotificationCreateNotificationStrategyRequest ToNotificationCreateNotificationStrategyRequest(this GenericMessage generic)
        {
            return generic.MessageName == NotificationCreateNotificationStrategyRequest.Name ? new NotificationCreateNotificationStrategyRequest(generic) : null;
        }

        public static NotificationCreateNotificationStrategyResponse ToNotificationCreateNotificationStrategyResponse(this GenericMessage generic)
        {
            return generic.MessageName == NotificationCreateNotificationStrategyResponse.Name ? new NotificationCreateNotificationStrategyResponse(generic) : null;
        }
    }
}
