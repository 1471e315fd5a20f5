/*
 * Wraps the reply to a delete-rules request, carrying a JSON body with two string lists, Deleted
 * and Failed. A received message is built from a GenericMessage and its body is parsed lazily on
 * first access. An outgoing reply is built from a routing source together with either both lists
 * or an Error. When sending, the cached body is serialized back to UTF-8 bytes. The static ToLv
 * and FromLv methods act on raw body bytes only, re-encoding between the default converters and
 * the LabVIEW converter, and are the functions the conversion table points at.
 */
namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages
{
    using System.Globalization;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using NationalInstruments.Skyline.MessageBus;
    using NationalInstruments.Skyline.MessageBus.Interfaces;
    using NationalInstruments.Skyline.MessageBus.JsonConverters;

    /// <summary>
    /// The attribute name and the conversion-table key both come from the Name constant, which
    /// keeps the two in step.
    /// </summary>
    [MessageAttribute(Name = TagRuleEngineDeleteRulesResponse.Name)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class TagRuleEngineDeleteRulesResponse : ResponseMessage
    {
        public const string Name = "TagRuleEngineDeleteRulesResponse";

        /// <summary>
        /// One static converter set is used both for parsing and for serializing the body, so a
        /// body read and written back keeps the same JSON form.
        /// </summary>
        private static readonly JsonConverter[] _converters = MessageBase.DefaultConverters;

        /// <summary>
        /// Stays null until MessageBody is first read. After that, property setters change this
        /// cached object, and sending serializes it in place of the original BodyString.
        /// </summary>
        private TagRuleEngineDeleteRulesResponseBody _body;

        public TagRuleEngineDeleteRulesResponse([NotNull] GenericMessage message)
            : base(message)
        {
        }

        /// <summary>
        /// The reply is addressed to routingSource.ReplyTo and carries the same CorrelationId,
        /// which lets the requester match it to its request.
        /// </summary>
        public TagRuleEngineDeleteRulesResponse(
            [NotNull] IRoutingSource routingSource,
            [NotNull] System.Collections.Generic.List<string> deleted,
            [NotNull] System.Collections.Generic.List<string> failed)
            : base(Name, "application/json", routingSource.ReplyTo)
        {
            CorrelationId = routingSource.CorrelationId;
            Deleted = deleted;
            Failed = failed;
        }

        /// <summary>
        /// The error form never touches Deleted or Failed. If the body is still empty when the
        /// message is serialized, MessageBody supplies a fresh default body object.
        /// </summary>
        public TagRuleEngineDeleteRulesResponse([NotNull] IRoutingSource routingSource, [NotNull] Error error)
            : base(Name, "application/json", routingSource.ReplyTo)
        {
            CorrelationId = routingSource.CorrelationId;
            Error = error;
        }

        [JsonIgnore]
        public System.Collections.Generic.List<string> Deleted
        {
            get => MessageBody.Deleted;
            set => MessageBody.Deleted = value;
        }

        [JsonIgnore]
        public System.Collections.Generic.List<string> Failed
        {
            get => MessageBody.Failed;
            set => MessageBody.Failed = value;
        }

        [JsonIgnore]
        private TagRuleEngineDeleteRulesResponseBody MessageBody
        {
            get
            {
                // Parses only once. A null or empty BodyString yields a new default body object.
                // Any other text goes through Newtonsoft deserialization, which throws if the JSON
                // is malformed.
                if (_body is null)
                {
                    var bodyString = BodyString;
                    _body = string.IsNullOrEmpty(bodyString)
                        ? new TagRuleEngineDeleteRulesResponseBody()
                        : JsonConvert.DeserializeObject<TagRuleEngineDeleteRulesResponseBody>(bodyString, _converters);
                }

                return _body;
            }
        }

        /// <summary>
        /// Serializes the cached body, so the bytes reflect any changes made through Deleted and
        /// Failed, not the text the message arrived with.
        /// </summary>
        protected override byte[] GetMessageBodyAsBytes()
        {
            return System.Text.Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(
                    MessageBody,
                    _converters));
        }

        /// <summary>
        /// Rewrites generic.BodyBytes in place: it decodes the UTF-8 text with the default
        /// converters, then re-encodes it with LabviewJsonConverter. It works on the raw bytes and
        /// never uses an instance or its _body cache.
        /// </summary>
        [UsedImplicitly]
        public static void ToLv(GenericMessage generic)
        {
            var response = JsonConvert.DeserializeObject<TagRuleEngineDeleteRulesResponseBody>(
                System.Text.Encoding.UTF8.GetString(generic.BodyBytes),
                _converters);
            generic.BodyBytes = System.Text.Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(response, LabviewJsonConverter.Instance));
        }

        /// <summary>
        /// Performs the inverse of ToLv: it reads the bytes with the LabVIEW converter and writes
        /// them back with the default converters.
        /// </summary>
        [UsedImplicitly]
        public static void FromLv(GenericMessage generic)
        {
            var response = JsonConvert.DeserializeObject<TagRuleEngineDeleteRulesResponseBody>(
                System.Text.Encoding.UTF8.GetString(generic.BodyBytes),
                LabviewJsonConverter.Instance);
            generic.BodyBytes = System.Text.Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(response, _converters));
        }

        /// <summary>
        /// Reading Deleted and Failed here triggers the lazy body parse. Each field is formatted
        /// with the invariant culture and followed by a " | " separator, including after the last
        /// field.
        /// </summary>
        public string GetBodyLogString()
        {
            return string.Empty +
                   string.Format(CultureInfo.InvariantCulture, "Deleted={0} | ", Deleted) +
                   string.Format(CultureInfo.InvariantCulture, "Failed={0} | ", Failed);
        }
    }
}
