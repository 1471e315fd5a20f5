/*
 * Defines the JSON payloads and typed message-bus wrappers for creating and updating tag rules,
 * plus the body shape for toggling them. Each wrapper class holds a GenericMessage. Its public
 * properties read and write a private body object that is parsed from the base BodyString on first
 * access and then cached in _body. GetMessageBodyAsBytes turns that cached body back into UTF-8
 * JSON with the default converters. Requests are addressed with a routing parameter, while
 * responses go to the requester's ReplyTo with its CorrelationId. The static ToLv and FromLv
 * methods rewrite a raw body between default-converter JSON and LabVIEW-converter JSON without
 * building a wrapper.
 */
namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json;
    using NationalInstruments.Skyline.MessageBus;
    using Interfaces = NationalInstruments.Skyline.MessageBus.Interfaces;
    using JsonConverters = NationalInstruments.Skyline.MessageBus.JsonConverters;

    /// <summary>
    /// Serialized form of one alarm condition. Set points and deadband travel as strings, while the
    /// severity level is an int, so it reads 0 when the JSON omits it.
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// Newtonsoft.Json builds the object through this empty constructor and then fills
        /// properties by their JsonProperty names. Any key absent from the JSON leaves its property
        /// null, false or zero.
        /// </summary>
        [JsonConstructor]
        public Condition()
        {
        }

        [JsonProperty("setPoints")]
        public List<string> SetPoints { get; set; }

        [JsonProperty("comparator")]
        public Comparator Comparator { get; set; }

        [JsonProperty("deadband")]
        public string Deadband { get; set; }

        [JsonProperty("severityLevel")]
        public int SeverityLevel { get; set; }

        [JsonProperty("notificationStrategyIds")]
        public List<string> NotificationStrategyIds { get; set; }

    }

    /// <summary>
    /// Full rule as carried in a create request. The JSON keys come from the attribute strings, so
    /// renaming a C# property keeps the wire format, but editing an attribute string changes it.
    /// </summary>
    public class Rule
    {
        [JsonConstructor]
        public Rule()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("searchPath")]
        public string SearchPath { get; set; }

        [JsonProperty("tagDataType")]
        public TagDataType TagDataType { get; set; }

        [JsonProperty("condition")]
        public Condition Condition { get; set; }

        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }

        [JsonProperty("notificationStrategyIds")]
        public List<string> NotificationStrategyIds { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// UpdatedAt is a non-nullable DateTime, so a rule parsed from JSON without updatedAt gets
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("alarmInstanceDisplayNameTemplate")]
        public string AlarmInstanceDisplayNameTemplate { get; set; }

        [JsonProperty("alarmInstanceDescriptionTemplate")]
        public string AlarmInstanceDescriptionTemplate { get; set; }

        /// <summary>
        /// A string-to-string dictionary serializes as a JSON object of string values, e.g.
        /// {"unit":"C"}.
        /// </summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

        [JsonProperty("workspace")]
        public string Workspace { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

    }

    /// <summary>
    /// Payload shape for a named filter on a tag path. Workspaces is a list here, unlike the single
    /// workspace string on Rule.
    /// </summary>
    public class FilterDefinition
    {
        [JsonConstructor]
        public FilterDefinition()
        {
        }

        [JsonProperty("filters")]
        public Filters Filters { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("tagPath")]
        public string TagPath { get; set; }

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("workspaces")]
        public List<string> Workspaces { get; set; }

    }
    #region TagRuleEngineCreateRuleRequest
    /// <summary>
    /// Wire body of the create request: the rule is nested under one "rule" key, e.g.
    /// {"rule":{"id":"r1",...}}.
    /// </summary>
    public class TagRuleEngineCreateRuleRequestBody
    {
        [JsonProperty("rule")]
        public Rule Rule { get; set; }

    }

    /// <summary>
    /// The Name constant feeds MessageAttribute and is also what the GenericMessage extension
    /// methods compare MessageName against, so both uses depend on this one string.
    /// </summary>
    [MessageAttribute(Name = Name)]
    public class TagRuleEngineCreateRuleRequest : RequestMessage
    {
        public const string Name = "TagRuleEngineCreateRuleRequest";
        /// <summary>
        /// Passed to the base constructor only when this side builds a new request; wrapping a
        /// received GenericMessage does not use it.
        /// </summary>
        private const string RoutingParam = "TagRuleEngine";

        /// <summary>
        /// Read from MessageBase.DefaultConverters once, at type initialization, and used for every
        /// default-format parse and serialization in this class.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Null until MessageBody is first read. After that it holds the parsed or new body, and
        /// every property read and write goes to this cached object.
        /// </summary>
        private TagRuleEngineCreateRuleRequestBody _body;
        /// <summary>
        /// Wraps a received message without parsing it. The body is decoded only when Rule is first
        /// touched, so malformed JSON fails there rather than in this constructor.
        /// </summary>
        public TagRuleEngineCreateRuleRequest(GenericMessage message) : base(message)
        {
        }

        /// <summary>
        /// Builds an outgoing request. Assigning Rule goes through MessageBody, which creates the
        /// body object at that point, or parses BodyString if the base message already has one.
        /// </summary>
        public TagRuleEngineCreateRuleRequest(Rule rule) : base(Name, "application/json", RoutingParam)
        {
            this.Rule = rule;
        }

        /// <summary>
        /// JsonIgnore keeps the wrapper's own property out of serialization; the value lives in the
        /// body, which GetMessageBodyAsBytes writes.
        /// </summary>
        [JsonIgnore]
        public Rule Rule
        {
            get { return MessageBody.Rule; }
            set { MessageBody.Rule = value; }
        }

        [JsonIgnore]
        private TagRuleEngineCreateRuleRequestBody MessageBody
        {
            get
            {
                // If BodyString is null or "", a new body is used and Rule reads null. If it is
                // {"rule":{"id":"r1"}}, the parsed body gives Rule.Id = "r1".
                if (_body == null)
                {
                    var bodyStr = BodyString;
                    _body = string.IsNullOrEmpty(bodyStr)
                        ? new TagRuleEngineCreateRuleRequestBody()
                        : JsonConvert.DeserializeObject<TagRuleEngineCreateRuleRequestBody>(bodyStr, _converters);
                }
                return _body;
            }
        }

        /// <summary>
        /// Serializes whatever MessageBody holds at send time, so property changes made after
        /// construction are included. If nothing touched the body yet, this first parses BodyString
        /// and then writes it back out.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Rewrites generic.BodyBytes in place. It decodes the UTF-8 JSON with the default
        /// converters, then re-encodes the same object with LabviewJsonConverter. JSON keys that
        /// the body class lacks are not carried over.
        /// </summary>
        public static void ToLv(GenericMessage generic)
        {
            var body = JsonConvert.DeserializeObject<TagRuleEngineCreateRuleRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonConverters.LabviewJsonConverter.Instance));
        }

        /// <summary>
        /// Inverse of ToLv: it parses with LabviewJsonConverter and writes back with the default
        /// converters. Call the one that matches the format the bytes are currently in.
        /// </summary>
        public static void FromLv(GenericMessage generic)
        {
            var body = JsonConvert.DeserializeObject<TagRuleEngineCreateRuleRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), JsonConverters.LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, _converters));
        }

        /// <summary>
        /// Builds one line of "Name=value | " pairs using the invariant culture. Rule has no
        /// ToString override in the shown code, so it logs as its type name, and a null Rule gives
        /// "Rule= | ".
        /// </summary>
        public string GetBodyLogString()
        {
            var ret = string.Empty;

            ret += string.Format(CultureInfo.InvariantCulture, "Rule={0} | ", this.Rule);

            return ret;
        }

    }
    #endregion
    #region TagRuleEngineCreateRuleResponse
    /// <summary>
    /// Create response body; a success reply carries only an id, e.g. {"id":"r1"}.
    /// </summary>
    public class TagRuleEngineCreateRuleResponseBody
    {
        [JsonProperty("id")]
        public string Id { get; set; }

    }

    [MessageAttribute(Name = Name)]
    public class TagRuleEngineCreateRuleResponse : ResponseMessage
    {
        public const string Name = "TagRuleEngineCreateRuleResponse";

        private static readonly Newtonsoft.Json.JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Same lazy cache as in the request: null until MessageBody is first read, then reused.
        /// </summary>
        private TagRuleEngineCreateRuleResponseBody _body;
        public TagRuleEngineCreateRuleResponse(GenericMessage message) : base(message)
        {
        }

        /// <summary>
        /// Success reply: it is addressed to routingSource.ReplyTo and stamped with its
        /// CorrelationId so it can be paired with the originating request.
        /// </summary>
        public TagRuleEngineCreateRuleResponse(Interfaces.IRoutingSource routingSource, string id) : base(Name, "application/json", routingSource.ReplyTo)
        {
            this.CorrelationId = routingSource.CorrelationId;

            this.Id = id;
        }

        /// <summary>
        /// Error reply: Id is never assigned, so a serialized body from this constructor holds no
        /// id value.
        /// </summary>
        public TagRuleEngineCreateRuleResponse(Interfaces.IRoutingSource routingSource, Error error) : base(Name, "application/json", routingSource.ReplyTo)
        {
            this.CorrelationId = routingSource.CorrelationId;
            this.Error = error;
        }

        [JsonIgnore]
        public string Id
        {
            get { return MessageBody.Id; }
            set { MessageBody.Id = value; }
        }

        [JsonIgnore]
        private TagRuleEngineCreateRuleResponseBody MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var bodyStr = BodyString;
                    _body = string.IsNullOrEmpty(bodyStr)
                        ? new TagRuleEngineCreateRuleResponseBody()
                        : JsonConvert.DeserializeObject<TagRuleEngineCreateRuleResponseBody>(bodyStr, _converters);
                }
                return _body;
            }
        }

        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Same in-place format conversion as the create request, applied to the {"id":...} body.
        /// </summary>
        public static void ToLv(GenericMessage generic)
        {
            var body = JsonConvert.DeserializeObject<TagRuleEngineCreateRuleResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonConverters.LabviewJsonConverter.Instance));
        }

        public static void FromLv(GenericMessage generic)
        {
            var body = JsonConvert.DeserializeObject<TagRuleEngineCreateRuleResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), JsonConverters.LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, _converters));
        }

        /// <summary>
        /// Logs only the Id, e.g. "Id=r1 | "; a null Id yields "Id= | ".
        /// </summary>
        public string GetBodyLogString()
        {
            var ret = string.Empty;

            ret += string.Format(CultureInfo.InvariantCulture, "Id={0} | ", this.Id);

            return ret;
        }

    }
    #endregion
    #region TagRuleEngineUpdateRuleRequest
    /// <summary>
    /// Update body: mostly the fields of Rule, plus an Updates object. Rule's tagDataType,
    /// updatedAt, workspace and version have no counterpart here.
    /// </summary>
    public class TagRuleEngineUpdateRuleRequestBody
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("updates")]
        public Updates Updates { get; set; }

        [JsonProperty("searchPath")]
        public string SearchPath { get; set; }

        [JsonProperty("condition")]
        public Condition Condition { get; set; }

        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }

        [JsonProperty("notificationStrategyIds")]
        public List<string> NotificationStrategyIds { get; set; }

        /// <summary>
        /// Non-nullable, unlike the string and list fields. It cannot be left unset and reads false
        /// unless the JSON or the constructor supplies true.
        /// </summary>
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("alarmInstanceDisplayNameTemplate")]
        public string AlarmInstanceDisplayNameTemplate { get; set; }

        [JsonProperty("alarmInstanceDescriptionTemplate")]
        public string AlarmInstanceDescriptionTemplate { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; }

    }

    [MessageAttribute(Name = Name)]
    public class TagRuleEngineUpdateRuleRequest : RequestMessage
    {
        public const string Name = "TagRuleEngineUpdateRuleRequest";
        private const string RoutingParam = "TagRuleEngine";

        private static readonly Newtonsoft.Json.JsonConverter[] _converters = MessageBase.DefaultConverters;

        private TagRuleEngineUpdateRuleRequestBody _body;
        public TagRuleEngineUpdateRuleRequest(GenericMessage message) : base(message)
        {
        }

        /// <summary>
        /// Takes every body field in order. Each assignment writes through MessageBody, so the
        /// first one creates the body and the rest fill it. Null arguments are stored as null, but
        /// Disabled, being a bool, always carries a value.
        /// </summary>
        public TagRuleEngineUpdateRuleRequest(string id, Updates updates, string searchPath, Condition condition, List<Condition> conditions, List<string> notificationStrategyIds, bool disabled, string displayName, string description, string alarmInstanceDisplayNameTemplate, string alarmInstanceDescriptionTemplate, Dictionary<string, string> properties, List<string> keywords) : base(Name, "application/json", RoutingParam)
        {
            this.Id = id;
            this.Updates = updates;
            this.SearchPath = searchPath;
            this.Condition = condition;
            this.Conditions = conditions;
            this.NotificationStrategyIds = notificationStrategyIds;
            this.Disabled = disabled;
            this.DisplayName = displayName;
            this.Description = description;
            this.AlarmInstanceDisplayNameTemplate = alarmInstanceDisplayNameTemplate;
            this.AlarmInstanceDescriptionTemplate = alarmInstanceDescriptionTemplate;
            this.Properties = properties;
            this.Keywords = keywords;
        }

        [JsonIgnore]
        public string Id
        {
            get { return MessageBody.Id; }
            set { MessageBody.Id = value; }
        }

        [JsonIgnore]
        public Updates Updates
        {
            get { return MessageBody.Updates; }
            set { MessageBody.Updates = value; }
        }

        [JsonIgnore]
        public string SearchPath
        {
            get { return MessageBody.SearchPath; }
            set { MessageBody.SearchPath = value; }
        }

        [JsonIgnore]
        public Condition Condition
        {
            get { return MessageBody.Condition; }
            set { MessageBody.Condition = value; }
        }

        [JsonIgnore]
        public List<Condition> Conditions
        {
            get { return MessageBody.Conditions; }
            set { MessageBody.Conditions = value; }
        }

        [JsonIgnore]
        public List<string> NotificationStrategyIds
        {
            get { return MessageBody.NotificationStrategyIds; }
            set { MessageBody.NotificationStrategyIds = value; }
        }

        [JsonIgnore]
        public bool Disabled
        {
            get { return MessageBody.Disabled; }
            set { MessageBody.Disabled = value; }
        }

        [JsonIgnore]
        public string DisplayName
        {
            get { return MessageBody.DisplayName; }
            set { MessageBody.DisplayName = value; }
        }

        [JsonIgnore]
        public string Description
        {
            get { return MessageBody.Description; }
            set { MessageBody.Description = value; }
        }

        [JsonIgnore]
        public string AlarmInstanceDisplayNameTemplate
        {
            get { return MessageBody.AlarmInstanceDisplayNameTemplate; }
            set { MessageBody.AlarmInstanceDisplayNameTemplate = value; }
        }

        [JsonIgnore]
        public string AlarmInstanceDescriptionTemplate
        {
            get { return MessageBody.AlarmInstanceDescriptionTemplate; }
            set { MessageBody.AlarmInstanceDescriptionTemplate = value; }
        }

        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            get { return MessageBody.Properties; }
            set { MessageBody.Properties = value; }
        }

        [JsonIgnore]
        public List<string> Keywords
        {
            get { return MessageBody.Keywords; }
            set { MessageBody.Keywords = value; }
        }

        [JsonIgnore]
        private TagRuleEngineUpdateRuleRequestBody MessageBody
        {
            get
            {
                // Parsed once and then cached, so these properties keep reading the same body
                // object even if BodyString later differs.
                if (_body == null)
                {
                    var bodyStr = BodyString;
                    _body = string.IsNullOrEmpty(bodyStr)
                        ? new TagRuleEngineUpdateRuleRequestBody()
                        : JsonConvert.DeserializeObject<TagRuleEngineUpdateRuleRequestBody>(bodyStr, _converters);
                }
                return _body;
            }
        }

        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        public static void ToLv(GenericMessage generic)
        {
            var body = JsonConvert.DeserializeObject<TagRuleEngineUpdateRuleRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonConverters.LabviewJsonConverter.Instance));
        }

        public static void FromLv(GenericMessage generic)
        {
            var body = JsonConvert.DeserializeObject<TagRuleEngineUpdateRuleRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), JsonConverters.LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, _converters));
        }

        /// <summary>
        /// Logs every field in body order. Updates, Condition and the lists appear as whatever
        /// their ToString returns, and booleans appear as True or False, e.g. "Id=r1 | ...
        /// Disabled=False | ".
        /// </summary>
        public string GetBodyLogString()
        {
            var ret = string.Empty;

            ret += string.Format(CultureInfo.InvariantCulture, "Id={0} | ", this.Id);
            ret += string.Format(CultureInfo.InvariantCulture, "Updates={0} | ", this.Updates);
            ret += string.Format(CultureInfo.InvariantCulture, "SearchPath={0} | ", this.SearchPath);
            ret += string.Format(CultureInfo.InvariantCulture, "Condition={0} | ", this.Condition);
            ret += string.Format(CultureInfo.InvariantCulture, "Conditions={0} | ", this.Conditions);
            ret += string.Format(CultureInfo.InvariantCulture, "NotificationStrategyIds={0} | ", this.NotificationStrategyIds);
            ret += string.Format(CultureInfo.InvariantCulture, "Disabled={0} | ", this.Disabled);
            ret += string.Format(CultureInfo.InvariantCulture, "DisplayName={0} | ", this.DisplayName);
            ret += string.Format(CultureInfo.InvariantCulture, "Description={0} | ", this.Description);
            ret += string.Format(CultureInfo.InvariantCulture, "AlarmInstanceDisplayNameTemplate={0} | ", this.AlarmInstanceDisplayNameTemplate);
            ret += string.Format(CultureInfo.InvariantCulture, "AlarmInstanceDescriptionTemplate={0} | ", this.AlarmInstanceDescriptionTemplate);
            // Properties is logged by count only. The null-conditional makes a null dictionary
            // print "Properties.Count= | " instead of throwing.
            ret += string.Format(CultureInfo.InvariantCulture, "Properties.Count={0} | ", this.Properties?.Count);
            ret += string.Format(CultureInfo.InvariantCulture, "Keywords={0} | ", this.Keywords);

            return ret;
        }

    }
    #endregion
    #region TagRuleEngineUpdateRuleResponse
    /// <summary>
    /// Has no fields; the update response class defines no MessageBody, body serialization or
    /// ToLv/FromLv of its own.
    /// </summary>
    public class TagRuleEngineUpdateRuleResponseBody
    {
    }

    [MessageAttribute(Name = Name)]
    public class TagRuleEngineUpdateRuleResponse : ResponseMessage
    {
        public const string Name = "TagRuleEngineUpdateRuleResponse";

        public TagRuleEngineUpdateRuleResponse(GenericMessage message) : base(message)
        {
        }

        /// <summary>
        /// Empty success reply, addressed to the requester's ReplyTo and carrying its
        /// CorrelationId.
        /// </summary>
        public TagRuleEngineUpdateRuleResponse(Interfaces.IRoutingSource routingSource) : base(Name, "application/json", routingSource.ReplyTo)
        {
            this.CorrelationId = routingSource.CorrelationId;
        }

        /// <summary>
        /// Failure reply: only the Error, destination and correlation are set.
        /// </summary>
        public TagRuleEngineUpdateRuleResponse(Interfaces.IRoutingSource routingSource, Error error) : base(Name, "application/json", routingSource.ReplyTo)
        {
            this.CorrelationId = routingSource.CorrelationId;
            this.Error = error;
        }
    }
    #endregion
    #region TagRuleEngineToggleRulesRequest
    /// <summary>
    /// Toggle body: one disabled flag together with a list of rule ids, e.g.
    /// {"ids":["a","b"],"disabled":true}.
    /// </summary>
    public class TagRuleEngineToggleRulesRequestBody
    {
        [JsonProperty("ids")]
        public List<string> Ids { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

    }
    #endregion
}
