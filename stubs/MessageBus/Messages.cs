// Stand-in for the message bus library's message classes (not available here).
using System;
using System.Text;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Common;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NationalInstruments.Skyline.MessageBus
{
    public enum MessageKind
    {
        Request,
        Response,
        Broadcast,
        Routed
    }

    /// <summary>Maps a message class to its bus name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MessageAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>Any message as it travels on the bus: name, header, routing and a UTF-8 JSON body.</summary>
    public class GenericMessage : IRoutingSource
    {
        public string MessageName { get; set; }

        public MessageKind Kind { get; set; }

        public MessageHeader Header { get; set; } = new MessageHeader();

        /// <summary>The queue a request or routed message goes to.</summary>
        public string RoutingParam { get; set; }

        /// <summary>The service that sent a routed message.</summary>
        public string Source { get; set; }

        public string ReplyTo { get; set; }

        public string CorrelationId { get; set; }

        public string ContentType { get; set; }

        public byte[] BodyBytes { get; set; }

        /// <summary>The error a response carries, if any.</summary>
        public Error Error { get; set; }

        /// <summary>Set by the receiving subscriber from the header's key.</summary>
        public AuthResult AuthResult { get; set; }

        public string BodyString => BodyBytes == null ? null : Encoding.UTF8.GetString(BodyBytes);

        public GenericMessage Copy()
        {
            var copy = (GenericMessage)MemberwiseClone();
            copy.Header = Header?.Clone() ?? new MessageHeader();
            return copy;
        }
    }

    /// <summary>Common base of the typed messages: a received message keeps its body text.</summary>
    public abstract class MessageBase
    {
        private readonly GenericMessage _received;

        protected MessageBase(GenericMessage message)
        {
            _received = message;
            MessageName = message.MessageName;
            ContentType = message.ContentType;
            Header = message.Header ?? new MessageHeader();
            CorrelationId = message.CorrelationId;
        }

        protected MessageBase(string name, string contentType)
        {
            MessageName = name;
            ContentType = contentType;
            Header = new MessageHeader();
        }

        /// <summary>The bus's JSON converters: enums by their EnumMember names.</summary>
        public static JsonConverter[] DefaultConverters { get; } = { new StringEnumConverter() };

        [JsonIgnore]
        public string MessageName { get; }

        [JsonIgnore]
        public string ContentType { get; }

        [JsonIgnore]
        public MessageHeader Header { get; }

        [JsonIgnore]
        public string CorrelationId { get; set; }

        /// <summary>The received body text; null for a message built to be sent.</summary>
        [JsonIgnore]
        public string BodyString => _received?.BodyString;

        protected abstract MessageKind Kind { get; }

        protected virtual byte[] GetMessageBodyAsBytes()
        {
            return _received?.BodyBytes ?? Encoding.UTF8.GetBytes("{}");
        }

        /// <summary>The message as it is put on the bus.</summary>
        public virtual GenericMessage ToGenericMessage()
        {
            return new GenericMessage
            {
                MessageName = MessageName,
                Kind = Kind,
                Header = Header.Clone(),
                CorrelationId = CorrelationId,
                ContentType = ContentType,
                BodyBytes = GetMessageBodyAsBytes()
            };
        }
    }

    public abstract class RequestMessage : MessageBase, IRoutingSource
    {
        protected RequestMessage(GenericMessage message)
            : base(message)
        {
            ReplyTo = message.ReplyTo;
            RoutingKey = message.RoutingParam;
            AuthResult = message.AuthResult;
        }

        protected RequestMessage(string name, string contentType, string routingParam)
            : base(name, contentType)
        {
            RoutingKey = routingParam;
        }

        [JsonIgnore]
        public string ReplyTo { get; set; }

        [JsonIgnore]
        public string RoutingKey { get; }

        [JsonIgnore]
        public AuthResult AuthResult { get; }

        protected override MessageKind Kind => MessageKind.Request;

        public override GenericMessage ToGenericMessage()
        {
            var generic = base.ToGenericMessage();
            generic.RoutingParam = RoutingKey;
            generic.ReplyTo = ReplyTo;
            return generic;
        }
    }

    public abstract class ResponseMessage : MessageBase
    {
        protected ResponseMessage(GenericMessage message)
            : base(message)
        {
            Error = message.Error;
        }

        protected ResponseMessage(string name, string contentType, string replyTo)
            : base(name, contentType)
        {
            ReplyTo = replyTo;
        }

        [JsonIgnore]
        public string ReplyTo { get; }

        [JsonIgnore]
        public Error Error { get; set; }

        [JsonIgnore]
        public bool HasError => Error != null;

        protected override MessageKind Kind => MessageKind.Response;

        public override GenericMessage ToGenericMessage()
        {
            var generic = base.ToGenericMessage();
            generic.ReplyTo = ReplyTo;
            generic.Error = Error;
            return generic;
        }
    }

    /// <summary>A message every subscriber of its name receives.</summary>
    public abstract class BroadcastMessage : MessageBase
    {
        protected BroadcastMessage(GenericMessage message)
            : base(message)
        {
        }

        protected BroadcastMessage(string name, string contentType)
            : base(name, contentType)
        {
        }

        protected override MessageKind Kind => MessageKind.Broadcast;
    }

    /// <summary>A one-way message to a named service.</summary>
    public abstract class RoutedMessage : MessageBase
    {
        protected RoutedMessage(GenericMessage message)
            : base(message)
        {
            RoutingKey = message.RoutingParam;
            Source = message.Source;
        }

        protected RoutedMessage(string name, string contentType, string routingParam)
            : base(name, contentType)
        {
            RoutingKey = routingParam;
        }

        [JsonIgnore]
        public string RoutingKey { get; }

        [JsonIgnore]
        public string Source { get; }

        protected override MessageKind Kind => MessageKind.Routed;

        public override GenericMessage ToGenericMessage()
        {
            var generic = base.ToGenericMessage();
            generic.RoutingParam = RoutingKey;
            return generic;
        }
    }
}
