// Stand-in for the message library of the alarm service (not available here).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.AlarmsMessages;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NationalInstruments.Skyline.Alarms.AlarmInstanceMessages
{
    /// <summary>What a transition does to an alarm instance.</summary>
    public enum AlarmTransitionType
    {
        [EnumMember(Value = "NONE")]
        None = 0,

        [EnumMember(Value = "SET")]
        Set = 1,

        [EnumMember(Value = "CLEAR")]
        Clear = 2,

        [EnumMember(Value = "CLOSED")]
        Closed = 3
    }

    public class AlarmTransition
    {
        [JsonProperty("transitionType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AlarmTransitionType TransitionType { get; set; }

        [JsonProperty("occurredAt")]
        public DateTime OccurredAt { get; set; }

        [JsonProperty("severityLevel")]
        public int SeverityLevel { get; set; }

        [JsonProperty("shortText")]
        public string ShortText { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

        [JsonProperty("notificationStrategyIds")]
        public List<string> NotificationStrategyIds { get; set; }
    }

    [Flags]
    public enum Filters
    {
        [EnumMember(Value = "NONE")]
        None = 0,

        [EnumMember(Value = "PROPERTIES")]
        Properties = 1 << 0,

        [EnumMember(Value = "ACTIVE")]
        Active = 1 << 1
    }

    /// <summary>Which instances a query selects: those with all the properties, and with the active state.</summary>
    public class FilterDefinition
    {
        [JsonProperty("filters")]
        public Filters Filters { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }

    public class AlarmInstance
    {
        [JsonProperty("instanceId")]
        public string InstanceId { get; set; }

        [JsonProperty("alarmId")]
        public string AlarmId { get; set; }

        [JsonProperty("workspace")]
        public string Workspace { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("currentSeverityLevel")]
        public int CurrentSeverityLevel { get; set; }

        [JsonProperty("highestSeverityLevel")]
        public int HighestSeverityLevel { get; set; }

        [JsonProperty("condition")]
        public string Condition { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("resource")]
        public string Resource { get; set; }

        [JsonProperty("resourceType")]
        public string ResourceType { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; } = new List<string>();

        [JsonProperty("notificationStrategyIds")]
        public List<string> NotificationStrategyIds { get; set; } = new List<string>();

        [JsonProperty("transitions")]
        public List<AlarmTransition> Transitions { get; set; } = new List<AlarmTransition>();
    }

    public class AlarmInstanceUpdate
    {
        [JsonProperty("transition")]
        public AlarmTransition Transition { get; set; }

        [JsonProperty("alarmId")]
        public string AlarmId { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("notificationStrategyIds")]
        public List<string> NotificationStrategyIds { get; set; }

        [JsonProperty("resource")]
        public string Resource { get; set; }

        [JsonProperty("resourceType")]
        public string ResourceType { get; set; }

        [JsonProperty("condition")]
        public string Condition { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

        [JsonProperty("workspace")]
        public string Workspace { get; set; }
    }

    [Message(Name = Name)]
    public class AlarmInstanceCreateOrUpdateRequest : JsonRequest<AlarmInstanceUpdate>
    {
        public const string Name = "AlarmInstanceCreateOrUpdateRequest";

        public AlarmInstanceCreateOrUpdateRequest(GenericMessage message)
            : base(message)
        {
        }

        public AlarmInstanceCreateOrUpdateRequest(AlarmTransition transition, string alarmId, string createdBy,
            List<string> notificationStrategyIds = null, string resource = null, string resourceType = null, string condition = null,
            string displayName = null, string description = null, Dictionary<string, string> properties = null,
            List<string> keywords = null, string workspace = null)
            : base(Name, AlarmServiceNames.RoutingParam)
        {
            Body.Transition = transition;
            Body.AlarmId = alarmId;
            Body.CreatedBy = createdBy;
            Body.NotificationStrategyIds = notificationStrategyIds;
            Body.Resource = resource;
            Body.ResourceType = resourceType;
            Body.Condition = condition;
            Body.DisplayName = displayName;
            Body.Description = description;
            Body.Properties = properties;
            Body.Keywords = keywords;
            Body.Workspace = workspace;
        }
    }

    public class InstanceIdBody
    {
        [JsonProperty("instanceId")]
        public string InstanceId { get; set; }
    }

    [Message(Name = Name)]
    public class AlarmInstanceCreateOrUpdateResponse : JsonResponse<InstanceIdBody>
    {
        public const string Name = "AlarmInstanceCreateOrUpdateResponse";

        public AlarmInstanceCreateOrUpdateResponse(GenericMessage message)
            : base(message)
        {
        }

        public AlarmInstanceCreateOrUpdateResponse(IRoutingSource request, string instanceId, Error error = null)
            : base(Name, request)
        {
            Body.InstanceId = instanceId;
            Error = error;
        }
    }

    public class InstanceIdsBody
    {
        [JsonProperty("instanceIds")]
        public List<string> InstanceIds { get; set; } = new List<string>();
    }

    [Message(Name = Name)]
    public class AlarmInstanceDeleteByInstanceIdRequest : JsonRequest<InstanceIdsBody>
    {
        public const string Name = "AlarmInstanceDeleteByInstanceIdRequest";

        public AlarmInstanceDeleteByInstanceIdRequest(GenericMessage message)
            : base(message)
        {
        }

        public AlarmInstanceDeleteByInstanceIdRequest(List<string> instanceIds)
            : base(Name, AlarmServiceNames.RoutingParam)
        {
            Body.InstanceIds = instanceIds;
        }
    }

    [Message(Name = Name)]
    public class AlarmInstanceDeleteByInstanceIdResponse : JsonResponse<InstanceIdsBody>
    {
        public const string Name = "AlarmInstanceDeleteByInstanceIdResponse";

        public AlarmInstanceDeleteByInstanceIdResponse(GenericMessage message)
            : base(message)
        {
        }

        /// <summary>The deleted ids; the error names the first id that could not be deleted.</summary>
        public AlarmInstanceDeleteByInstanceIdResponse(IRoutingSource request, List<string> deleted, Error error)
            : base(Name, request)
        {
            Body.InstanceIds = deleted;
            Error = error;
        }
    }

    public class AlarmQuery
    {
        [JsonProperty("filter")]
        public FilterDefinition Filter { get; set; }

        [JsonProperty("orderBy")]
        public string OrderBy { get; set; }

        /// <summary>The largest page wanted; 0 for the service's own page size.</summary>
        [JsonProperty("take")]
        public int Take { get; set; }

        [JsonProperty("descending")]
        public bool Descending { get; set; }

        [JsonProperty("skip")]
        public int Skip { get; set; }
    }

    [Message(Name = Name)]
    public class AlarmInstanceQueryRequest : JsonRequest<AlarmQuery>
    {
        public const string Name = "AlarmInstanceQueryRequest";

        public AlarmInstanceQueryRequest(GenericMessage message)
            : base(message)
        {
        }

        public AlarmInstanceQueryRequest(FilterDefinition filter, string orderBy, int take, bool descending, int skip)
            : base(Name, AlarmServiceNames.RoutingParam)
        {
            Body.Filter = filter;
            Body.OrderBy = orderBy;
            Body.Take = take;
            Body.Descending = descending;
            Body.Skip = skip;
        }
    }

    public class AlarmPage
    {
        [JsonProperty("filterMatches")]
        public List<AlarmInstance> FilterMatches { get; set; } = new List<AlarmInstance>();

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }

    [Message(Name = Name)]
    public class AlarmInstanceQueryResponse : JsonResponse<AlarmPage>
    {
        public const string Name = "AlarmInstanceQueryResponse";

        public AlarmInstanceQueryResponse(GenericMessage message)
            : base(message)
        {
        }

        public AlarmInstanceQueryResponse(IRoutingSource request, List<AlarmInstance> filterMatches, int totalCount)
            : base(Name, request)
        {
            Body.FilterMatches = filterMatches;
            Body.TotalCount = totalCount;
        }

        [JsonIgnore]
        public List<AlarmInstance> FilterMatches => Body.FilterMatches;

        [JsonIgnore]
        public int TotalCount => Body.TotalCount;
    }

    public static class MessageExtensions
    {
        public static AlarmInstanceCreateOrUpdateRequest ToAlarmInstanceCreateOrUpdateRequest(this GenericMessage generic)
        {
            return generic.MessageName == AlarmInstanceCreateOrUpdateRequest.Name ? new AlarmInstanceCreateOrUpdateRequest(generic) : null;
        }

        public static AlarmInstanceCreateOrUpdateResponse ToAlarmInstanceCreateOrUpdateResponse(this GenericMessage generic)
        {
            return generic.MessageName == AlarmInstanceCreateOrUpdateResponse.Name ? new AlarmInstanceCreateOrUpdateResponse(generic) : null;
        }

        public static AlarmInstanceDeleteByInstanceIdRequest ToAlarmInstanceDeleteByInstanceIdRequest(this GenericMessage generic)
        {
            return generic.MessageName == AlarmInstanceDeleteByInstanceIdRequest.Name ? new AlarmInstanceDeleteByInstanceIdRequest(generic) : null;
        }

        public static AlarmInstanceDeleteByInstanceIdResponse ToAlarmInstanceDeleteByInstanceIdResponse(this GenericMessage generic)
        {
            return generic.MessageName == AlarmInstanceDeleteByInstanceIdResponse.Name ? new AlarmInstanceDeleteByInstanceIdResponse(generic) : null;
        }

        public static AlarmInstanceQueryRequest ToAlarmInstanceQueryRequest(this GenericMessage generic)
        {
            return generic.MessageName == AlarmInstanceQueryRequest.Name ? new AlarmInstanceQueryRequest(generic) : null;
        }

        public static AlarmInstanceQueryResponse ToAlarmInstanceQueryResponse(this GenericMessage generic)
        {
            return generic.MessageName == AlarmInstanceQueryResponse.Name ? new AlarmInstanceQueryResponse(generic) : null;
        }
    }
}
