using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Common;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.MessageBus.JsonConverters;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{


    /*********************************************************************************************************************************************/
    /********************************************* Message: TagRuleEngineToggleRulesRequest ******************************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineToggleRulesRequest
    /// Enables or disables TagRuleEngine rules
    /// </summary>
    [Message(Name = "TagRuleEngineToggleRulesRequest")]
    public class TagRuleEngineToggleRulesRequest : RequestMessage
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineToggleRulesRequest";
        
        /// <summary>
        /// Tag Rule Engine Routing Param In String Quotes
        /// </summary>
        private const string RoutingParam = "TagRuleEngine";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineToggleRulesRequestBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineToggleRulesRequest. </param>
        public TagRuleEngineToggleRulesRequest(GenericMessage message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="ids">A list of rule IDs.</param>
        /// <param name="disabled">If true, the rule will discontinue processing It can be modified by the UI.This can be reenabled by calling a message or via the UI. If false, the rule will continue processing.</param>
        public TagRuleEngineToggleRulesRequest( List<string> ids, bool disabled)
            : base(TagRuleEngineToggleRulesRequest.Name, "application/json", RoutingParam)  
        {
            // Both setters go through MessageBody, which is created empty here because a new
            // outgoing message has no body string yet.
            this.Ids = ids;
            this.Disabled = disabled;
        }
        
        /// <summary>
        /// Json Name - ids
        /// Array of Tag Rule Engine Rule IDs
        /// </summary>
        [JsonIgnore]
        public List<string> Ids 
        {
            get { return this.MessageBody.Ids; }
            set { this.MessageBody.Ids = value; }
        }
        
        /// <summary>
        /// Json Name - disabled
        /// If true, the rule will discontinue processing.
        /// It can be modified by the UI.This can be reenabled by calling a message or via the UI.
        /// If false, the rule will continue processing.
        /// </summary>
        [JsonIgnore]
        public   bool Disabled 
        {
            get { return this.MessageBody.Disabled; }
            set { this.MessageBody.Disabled = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineToggleRulesRequestBody  MessageBody
        {
            get
            {
                // The body is built lazily and cached, so every property getter and setter works
                // on the same instance; setters called from the constructor create an empty body
                // first and then fill it.
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // An empty or null body string yields a fresh body with default values (null
                    // lists, false, zero, null references) instead of a deserialize call; any
                    // other text is parsed once and cached in _body, so later changes to the raw
                    // body are not seen again.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineToggleRulesRequestBody() : JsonConvert.DeserializeObject<TagRuleEngineToggleRulesRequestBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            // The bytes always come from the cached body object, so values set through the
            // properties are what goes on the bus, encoded as UTF-8 JSON with the default
            // converters.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {
            // Reads the body in the bus JSON form and rewrites it in place in the LabVIEW form;
            // FromLv is the reverse, so the two must keep using the same body type to round-trip.
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineToggleRulesRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            // Reads the LabVIEW form and rewrites the bytes in the bus form with the default
            // converters, replacing the message body in place.
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineToggleRulesRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            // The list is passed to Format as an object, so the log shows the list's type name
            // rather than the individual IDs.
            logMessage += string.Format(CultureInfo.InvariantCulture, "Ids={0} | ", this.Ids);
            logMessage += string.Format(CultureInfo.InvariantCulture, "Disabled={0} | ", this.Disabled);
            return logMessage;
        }
    }

    /*********************************************************************************************************************************************/
    /******************************************** Body: TagRuleEngineToggleRulesResponse *********************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - Toggled:
    /// </summary>

    public class TagRuleEngineToggleRulesResponseBody
    {
    
        /// <summary>
        /// A list of rule IDs that were toggled.
        /// </summary>
        [JsonProperty("toggled")]
        public List<string> Toggled { get; set; }

        /// <summary>
        /// A list of rule IDs not found.
        /// </summary>
        [JsonProperty("notFound")]
        public List<string> NotFound { get; set; }
    }
    

    /*********************************************************************************************************************************************/
    /*********************************************** Message: TagRuleEngineToggleRulesResponse ***********************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineToggleRulesResponse
    /// Enables or disables TagRuleEngine rules
    /// </summary>
    [Message(Name = "TagRuleEngineToggleRulesResponse")]
    public class TagRuleEngineToggleRulesResponse : ResponseMessage 
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineToggleRulesResponse";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineToggleRulesResponseBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineToggleRulesResponse. </param>
        public TagRuleEngineToggleRulesResponse(GenericMessage message)
            : base(message)  
        {
        }
        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="routingSource">
        /// The response will be sent to the ReplyTo and CorrlationId contained by this routing source.
        /// </param>
        /// <param name="toggled">A list of rule IDs that were toggled.</param>
        /// <param name="notFound">A list of rule IDs not found.</param>
        public TagRuleEngineToggleRulesResponse(IRoutingSource routingSource, List<string> toggled, List<string> notFound) 
            : base(TagRuleEngineToggleRulesResponse.Name, "application/json", routingSource.ReplyTo)
        {
            // The reply copies the request's correlation ID so the requester can match this
            // response to its request; the destination comes from ReplyTo in the base call.
            this.CorrelationId = routingSource.CorrelationId;
            this.Toggled = toggled;
            this.NotFound = notFound;
        }
        
        /// <summary>
        /// Alternative class constructor to use when sending an error message response. Calls the base
        /// ResponseMessage constructor with no body.
        /// </summary>
        /// <param name="routingSource">
        /// The response will be sent to the ReplyTo and CorrlationId contained by this routing source.
        /// </param>
        /// <param name="error">The Error that occurred as a result of the source request.</param>
        public TagRuleEngineToggleRulesResponse(IRoutingSource routingSource, Error error) 
            : base(TagRuleEngineToggleRulesResponse.Name, "application/json", routingSource.ReplyTo)
        {
            // Only the error is set and the body is never touched, so a reply built this way
            // carries no toggled or notFound lists unless a property is read or written later.
            this.CorrelationId = routingSource.CorrelationId;
            this.Error = error;
        }
        
        /// <summary>
        /// Json Name - toggled
        /// A list of rule IDs that were toggled.
        /// </summary>
        [JsonIgnore]
        public List<string> Toggled 
        {
            get { return this.MessageBody.Toggled; }
            set { this.MessageBody.Toggled = value; }
        }
        
        /// <summary>
        /// Json Name - notFound
        /// A list of rule IDs not found.
        /// </summary>
        [JsonIgnore]
        public List<string> NotFound 
        {
            get { return this.MessageBody.NotFound; }
            set { this.MessageBody.NotFound = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineToggleRulesResponseBody  MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // Same lazy pattern as the request: an empty body string gives default values,
                    // so Toggled and NotFound are null rather than empty lists on an error reply.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineToggleRulesResponseBody() : JsonConvert.DeserializeObject<TagRuleEngineToggleRulesResponseBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {

            var objectData = JsonConvert.DeserializeObject<TagRuleEngineToggleRulesResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineToggleRulesResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            // Lists are formatted as objects, so the log shows their type name, not their
            // contents.
            logMessage += string.Format(CultureInfo.InvariantCulture, "Toggled={0} | ", this.Toggled);
            logMessage += string.Format(CultureInfo.InvariantCulture, "NotFound={0} | ", this.NotFound);
            return logMessage;
        }
    }   

    /*********************************************************************************************************************************************/
    /********************************************** Body: TagRuleEngineGetRuleRequest ************************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - Id:Rule ID
    /// </summary>

    public class TagRuleEngineGetRuleRequestBody
    {
    
        /// <summary>
        /// Example:rule_123456789
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
    

    /*********************************************************************************************************************************************/
    /********************************************* Message: TagRuleEngineGetRuleRequest **********************************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineGetRuleRequest
    /// gets a Rule with all of its configuration
    /// </summary>
    [Message(Name = "TagRuleEngineGetRuleRequest")]
    public class TagRuleEngineGetRuleRequest : RequestMessage
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineGetRuleRequest";
        
        /// <summary>
        /// Tag Rule Engine Routing Param In String Quotes
        /// </summary>
        private const string RoutingParam = "TagRuleEngine";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineGetRuleRequestBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineGetRuleRequest. </param>
        public TagRuleEngineGetRuleRequest(GenericMessage message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="id">Example:rule_123456789</param>
        public TagRuleEngineGetRuleRequest( string id)
            : base(TagRuleEngineGetRuleRequest.Name, "application/json", RoutingParam)  
        {
            this.Id = id;
        }
        
        /// <summary>
        /// Json Name - id
        /// Example:rule_123456789
        /// </summary>
        [JsonIgnore]
        public   string Id 
        {
            get { return this.MessageBody.Id; }
            set { this.MessageBody.Id = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineGetRuleRequestBody  MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // An empty body string leaves Id null; otherwise the JSON "id" field is read
                    // once and cached.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineGetRuleRequestBody() : JsonConvert.DeserializeObject<TagRuleEngineGetRuleRequestBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineGetRuleRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineGetRuleRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            logMessage += string.Format(CultureInfo.InvariantCulture, "Id={0} | ", this.Id);
            return logMessage;
        }
    }
    

    /*********************************************************************************************************************************************/
    /******************************************* Body: TagRuleEngineGetRuleResponse **************************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - Rule:The rule that was requested
    /// </summary>

    public class TagRuleEngineGetRuleResponseBody
    {
        /// <summary>
        /// The rule that was requested
        /// </summary>
        [JsonProperty("rule")]
        public Rule Rule { get; set; }
    }
    

    /*********************************************************************************************************************************************/
    /********************************************** Message: TagRuleEngineGetRuleResponse ********************************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineGetRuleResponse
    /// gets a Rule with all of its configuration
    /// </summary>
    [Message(Name = "TagRuleEngineGetRuleResponse")]
    public class TagRuleEngineGetRuleResponse : ResponseMessage 
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineGetRuleResponse";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineGetRuleResponseBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineGetRuleResponse. </param>
        public TagRuleEngineGetRuleResponse(GenericMessage message)
            : base(message)  
        {
        }
        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="routingSource">
        /// The response will be sent to the ReplyTo and CorrlationId contained by this routing source.
        /// </param>
        /// <param name="rule">The rule that was requested</param>
        public TagRuleEngineGetRuleResponse(IRoutingSource routingSource, Rule rule) 
            : base(TagRuleEngineGetRuleResponse.Name, "application/json", routingSource.ReplyTo)
        {
            // The correlation ID from the request's routing source ties this reply to the request
            // it answers.
            this.CorrelationId = routingSource.CorrelationId;
            this.Rule = rule;
        }
        
        /// <summary>
        /// Alternative class constructor to use when sending an error message response. Calls the base
        /// ResponseMessage constructor with no body.
        /// </summary>
        /// <param name="routingSource">
        /// The response will be sent to the ReplyTo and CorrlationId contained by this routing source.
        /// </param>
        /// <param name="error">The Error that occurred as a result of the source request.</param>
        public TagRuleEngineGetRuleResponse(IRoutingSource routingSource, Error error) 
            : base(TagRuleEngineGetRuleResponse.Name, "application/json", routingSource.ReplyTo)
        {
            // Error replies set no rule, so Rule reads as null on the receiving side.
            this.CorrelationId = routingSource.CorrelationId;
            this.Error = error;
        }
        
        /// <summary>
        /// Json Name - rule
        /// </summary>
        [JsonIgnore]
        public   Rule Rule 
        {
            get { return this.MessageBody.Rule; }
            set { this.MessageBody.Rule = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineGetRuleResponseBody  MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // An empty body string gives a body whose Rule is null.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineGetRuleResponseBody() : JsonConvert.DeserializeObject<TagRuleEngineGetRuleResponseBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {

            var objectData = JsonConvert.DeserializeObject<TagRuleEngineGetRuleResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineGetRuleResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            // The rule is formatted through its own ToString, which decides what the log shows.
            logMessage += string.Format(CultureInfo.InvariantCulture, "Rule={0} | ", this.Rule);
            return logMessage;
        }
    }   

    /*********************************************************************************************************************************************/
    /********************************************** Body: TagRuleEngineQueryRulesRequest *********************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - Filter:Filter• The filter to use to figure out what rules to return. If the values are not set, it will return the top X amounts of objects. Allowed filters are see schema.Skip• how many elements to skip before starting to return the results. This is used with take to paginate results. The default is 0. Take• The max amount of results to return. Skip with a take value can give the ability to paginate results. The max amount of active values allowed to return is 1000. The default take amount is 250. Note that if all objects in the system quality, all objects will count towards the total count, however, only active returned objects will appear in the results.
    /// </summary>

    public class TagRuleEngineQueryRulesRequestBody
    {
        /// <summary>
        /// The filter to use to figure out what rules to return. If the values are not set, it will return the top X amounts of objects. Allowed filters are see schema.
        /// </summary>
        [JsonProperty("filter")]
        public FilterDefinition Filter { get; set; }

        /// <summary>
        /// how many elements to skip before starting to return the results. This is used with take to paginate results. The default is 0.
        /// </summary>
        [JsonProperty("skip")]
        public int Skip { get; set; }

        /// <summary>
        /// The max amount of results to return. Skip with a take value can give the ability to paginate results. The max amount of active values allowed to return is 1000. The default take amount is 250. Note that if all objects in the system quality, all objects will count towards the total count, however, only active returned objects will appear in the results.
        /// </summary>
        [JsonProperty("take")]
        public int Take { get; set; }
    }
    

    /*********************************************************************************************************************************************/
    /******************************************* Message: TagRuleEngineQueryRulesRequest *********************************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineQueryRulesRequest
    /// Queries to list Rules based on a filter.
    /// </summary>
    [Message(Name = "TagRuleEngineQueryRulesRequest")]
    public class TagRuleEngineQueryRulesRequest : RequestMessage
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineQueryRulesRequest";
        
        /// <summary>
        /// Tag Rule Engine Routing Param In String Quotes
        /// </summary>
        private const string RoutingParam = "TagRuleEngine";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineQueryRulesRequestBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineQueryRulesRequest. </param>
        public TagRuleEngineQueryRulesRequest(GenericMessage message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="filter">Filter• The filter to use to figure out what rules to return. If the values are not set, it will return the top X amounts of objects.Allowed filters are see schema.</param>
        /// <param name="skip">Skip• how many elements to skip before starting to return the results.This is used with take to paginate results. The default is 0.</param>
        /// <param name="take">Take• The max amount of results to return. Skip with a take value can give the ability to paginate results. The max amount of active values allowed to return is 1000. The default take amount is 250.Note that if all objects in the system quality, all objects will count towards the total count, however, only active returned objects will appear in the results.</param>
        public TagRuleEngineQueryRulesRequest( FilterDefinition filter, int skip, int take)
            : base(TagRuleEngineQueryRulesRequest.Name, "application/json", RoutingParam)  
        {
            // Skip and Take are plain ints with no range check here; values such as a negative
            // skip or a take above the stated maximum are passed on as given.
            this.Filter = filter;
            this.Skip = skip;
            this.Take = take;
        }
        
        /// <summary>
        /// Json Name - filter
        /// The filter to use to figure out what rules to return. If the values are not set, it will return the top X amounts of objects. Allowed filters are see schema.
        /// </summary>
        [JsonIgnore]
        public   FilterDefinition Filter 
        {
            get { return this.MessageBody.Filter; }
            set { this.MessageBody.Filter = value; }
        }
        
        /// <summary>
        /// Json Name - skip
        /// how many elements to skip before starting to return the results. This is used with take to paginate results. The default is 0.
        /// </summary>
        [JsonIgnore]
        public   int Skip 
        {
            get { return this.MessageBody.Skip; }
            set { this.MessageBody.Skip = value; }
        }
        
        /// <summary>
        /// Json Name - take
        /// The max amount of results to return. Skip with a take value can give the ability to paginate results. The max amount of active values allowed to return is 1000. The default take amount is 250. Note that if all objects in the system quality, all objects will count towards the total count, however, only active returned objects will appear in the results.
        /// </summary>
        [JsonIgnore]
        public   int Take 
        {
            get { return this.MessageBody.Take; }
            set { this.MessageBody.Take = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineQueryRulesRequestBody  MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // When the body string is empty, Skip and Take read as 0 and Filter as null,
                    // which differs from the default take of 250 described in the documentation;
                    // the value 0 is what gets serialized.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineQueryRulesRequestBody() : JsonConvert.DeserializeObject<TagRuleEngineQueryRulesRequestBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineQueryRulesRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineQueryRulesRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            // Filter is formatted through its own ToString, which decides what the log shows.
            logMessage += string.Format(CultureInfo.InvariantCulture, "Filter={0} | ", this.Filter);
            logMessage += string.Format(CultureInfo.InvariantCulture, "Skip={0} | ", this.Skip);
            logMessage += string.Format(CultureInfo.InvariantCulture, "Take={0} | ", this.Take);
            return logMessage;
        }
    }

    /*********************************************************************************************************************************************/
    /******************************************* Body: TagRuleEngineQueryRulesResponse ***********************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - TotalCount:The total amount of objects filtered by the fitler request• includes (filters,take) Rules:The retrieved objects.
    /// </summary>

    public class TagRuleEngineQueryRulesResponseBody
    {
        /// <summary>
        /// The total amount of objects filtered by the fitler request• includes (filters,take)
        /// </summary>
        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }

        /// <summary>
        /// The retrieved objects.
        /// </summary>
        [JsonProperty("rules")]
        public List<Rule> Rules { get; set; }
    }
    

    /*********************************************************************************************************************************************/
    /********************************************* Message: TagRuleEngineQueryRulesResponse ******************************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineQueryRulesResponse
    /// Queries to list Rules based on a filter.
    /// </summary>
    [Message(Name = "TagRuleEngineQueryRulesResponse")]
    public class TagRuleEngineQueryRulesResponse : ResponseMessage 
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineQueryRulesResponse";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineQueryRulesResponseBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineQueryRulesResponse. </param>
        public TagRuleEngineQueryRulesResponse(GenericMessage message)
            : base(message)  
        {
        }
        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="routingSource">
        /// The response will be sent to the ReplyTo and CorrlationId contained by this routing source.
        /// </param>
        /// <param name="totalCount">The total amount of objects filtered by the fitler request• includes (filters,take)</param>
        /// <param name="rules">The retrieved objects.</param>
        public TagRuleEngineQueryRulesResponse(IRoutingSource routingSource, int totalCount, List<Rule> rules) 
            : base(TagRuleEngineQueryRulesResponse.Name, "application/json", routingSource.ReplyTo)
        {
            // The correlation ID from the request's routing source ties this reply to the request
            // it answers.
            this.CorrelationId = routingSource.CorrelationId;
            this.TotalCount = totalCount;
            this.Rules = rules;
        }
        
        /// <summary>
        /// Alternative class constructor to use when sending an error message response. Calls the base
        /// ResponseMessage constructor with no body.
        /// </summary>
        /// <param name="routingSource">
        /// The response will be sent to the ReplyTo and CorrlationId contained by this routing source.
        /// </param>
        /// <param name="error">The Error that occurred as a result of the source request.</param>
        public TagRuleEngineQueryRulesResponse(IRoutingSource routingSource, Error error) 
            : base(TagRuleEngineQueryRulesResponse.Name, "application/json", routingSource.ReplyTo)
        {
            // Error replies leave TotalCount at 0 and Rules null.
            this.CorrelationId = routingSource.CorrelationId;
            this.Error = error;
        }
        
        /// <summary>
        /// Json Name - totalCount
        /// The total amount of objects filtered by the fitler request• includes (filters,take)
        /// </summary>
        [JsonIgnore]
        public   int TotalCount 
        {
            get { return this.MessageBody.TotalCount; }
            set { this.MessageBody.TotalCount = value; }
        }
        
        /// <summary>
        /// Json Name - rules
        /// The retrieved objects.
        /// </summary>
        [JsonIgnore]
        public List<Rule> Rules 
        {
            get { return this.MessageBody.Rules; }
            set { this.MessageBody.Rules = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineQueryRulesResponseBody  MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // An empty body string gives TotalCount 0 and Rules null.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineQueryRulesResponseBody() : JsonConvert.DeserializeObject<TagRuleEngineQueryRulesResponseBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {

            var objectData = JsonConvert.DeserializeObject<TagRuleEngineQueryRulesResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineQueryRulesResponseBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            logMessage += string.Format(CultureInfo.InvariantCulture, "TotalCount={0} | ", this.TotalCount);
            // The list is formatted as an object, so the log shows its type name, not the rules.
            logMessage += string.Format(CultureInfo.InvariantCulture, "Rules={0} | ", this.Rules);
            return logMessage;
        }
    }   

    /*********************************************************************************************************************************************/
    /********************************************** Body: TagRuleEngineDeleteRulesRequest ********************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - Ids:Array of rule IDs to be deleted.DeletionOption:
    /// </summary>

    public class TagRuleEngineDeleteRulesRequestBody
    {
        /// <summary>
        /// Array of rule IDs to be deleted
        /// </summary>
        [JsonProperty("ids")]
        public List<string> Ids { get; set; }

        /// <summary>
        /// The deletion option determines if the tags produced by the program are deleted or if the tags are kept after the program is deleted from the rule engine.
        /// </summary>
        [JsonProperty("deletionOption")]
        public DeletionOption DeletionOption { get; set; }
    }
    

    /*********************************************************************************************************************************************/
    /********************************************* Message: TagRuleEngineDeleteRulesRequest ******************************************************/
    /*********************************************************************************************************************************************/
    
    

    /// <summary>
    /// Message Name - TagRuleEngineDeleteRulesRequest
    /// Deletes Rules.
    /// </summary>
    [Message(Name = "TagRuleEngineDeleteRulesRequest")]
    public class TagRuleEngineDeleteRulesRequest : RequestMessage
    {
        /// <summary>
        /// Message Name In String Quotes
        /// </summary>
        public const string Name = "TagRuleEngineDeleteRulesRequest";
        
        /// <summary>
        /// Tag Rule Engine Routing Param In String Quotes
        /// </summary>
        private const string RoutingParam = "TagRuleEngine";

        /// <summary>
        /// Message Body
        /// </summary>
        private TagRuleEngineDeleteRulesRequestBody _body;

        /// <summary>
        /// Json converters used for the message body
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="message">The incoming GenericMessage, convert to TagRuleEngineDeleteRulesRequest. </param>
        public TagRuleEngineDeleteRulesRequest(GenericMessage message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="ids">Array of rule IDs to be deleted.</param>
        /// <param name="deletionOption">The deletion option determines if the tags produced by the program are deleted or if the tags are kept after the program is deleted from the rule engine.</param>
        public TagRuleEngineDeleteRulesRequest( List<string> ids, DeletionOption deletionOption)
            : base(TagRuleEngineDeleteRulesRequest.Name, "application/json", RoutingParam)  
        {
            // DeletionOption is a value of its own type and is serialized by the default
            // converters, so the JSON form follows those converters.
            this.Ids = ids;
            this.DeletionOption = deletionOption;
        }
        
        /// <summary>
        /// Json Name - ids
        /// Array of rule IDs to be deleted.
        /// </summary>
        [JsonIgnore]
        public List<string> Ids 
        {
            get { return this.MessageBody.Ids; }
            set { this.MessageBody.Ids = value; }
        }
        
        /// <summary>
        /// Json Name - deletionOption
        /// </summary>
        [JsonIgnore]
        public   DeletionOption DeletionOption 
        {
            get { return this.MessageBody.DeletionOption; }
            set { this.MessageBody.DeletionOption = value; }
        }
        
        /// <summary>
        /// Gets the body of the message. Creates it if it doesn't yet exist.
        /// </summary>
        [JsonIgnore]
        private   TagRuleEngineDeleteRulesRequestBody  MessageBody
        {
            get
            {
                if (_body == null)
                {
                    var jsonString = this.BodyString;

                    // An empty body string leaves Ids null and DeletionOption at that type's
                    // default value.
                    _body = string.IsNullOrEmpty(jsonString) ? new TagRuleEngineDeleteRulesRequestBody() : JsonConvert.DeserializeObject<TagRuleEngineDeleteRulesRequestBody>(jsonString, _converters);
                }

                return this._body;
            }
        }

        /// <summary>
        /// Message Specific Method - Gets the body bytes of the message.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(MessageBody, _converters));
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void ToLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineDeleteRulesRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), _converters);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, LabviewJsonConverter.Instance));         
        }

        /// <summary>
        /// Converts the object to selected encoding
        /// </summary>
        /// <param name="generic"> generic message object </param>
        public static void FromLv(GenericMessage generic)
        {
            var objectData = JsonConvert.DeserializeObject<TagRuleEngineDeleteRulesRequestBody>(Encoding.UTF8.GetString(generic.BodyBytes), LabviewJsonConverter.Instance);
            generic.BodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectData, _converters));         
        }
        
        /// <summary>
        /// Returns string of message for logging  
        /// </summary>
        /// <returns> string representation of message </returns>
        public string GetBodyLogString()
        {
            var logMessage = string.Empty;
            // The list is formatted as an object, so the log shows its type name, not the IDs.
            logMessage += string.Format(CultureInfo.InvariantCulture, "Ids={0} | ", this.Ids);
            logMessage += string.Format(CultureInfo.InvariantCulture, "DeletionOption={0} | ", this.DeletionOption);
            return logMessage;
        }
    }

    /*********************************************************************************************************************************************/
    /******************************************* Body: TagRuleEngineDeleteRulesResponse **********************************************************/
    /*********************************************************************************************************************************************/
    

    /// <summary>
    /// Body - Deleted: A list of Ids requested for deletion that were successfully deleted.Failed• A list of Ids that failed to be successfully deleted, either because the they do not exist or the rule participates in a graph.Note: Graph's can be created from the user interface and if a request comes through to delete a rule that participates in a graph, then the rule will be reported as a failure.
    /// </summary>

    public class TagRuleEngineDeleteRulesResponseBody
    {
        /// <summary>
        /// A list of Ids requested for deletion that were successfully deleted.
        /// </summary>
        [JsonProperty("deleted")]
        public List<string> Deleted { get; set; }

        /// <summary>
        /// A list of Ids that failed to be successfully deleted, either because the they do not exist or the rule participates in a graph.Note: Graph's can be created from the user interface and if a request comes through to delete a rule that participates in a graph, then the rule will be reported as a failure.
        /// </summary>
        [JsonProperty("failed")]
        public List<string> Failed { get; set; }
    }
}
