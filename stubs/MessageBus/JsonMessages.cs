// Stand-in for the message bus library: typed messages whose body is one JSON object.
using System.Text;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.MessageBus
{
    internal static class JsonBody
    {
        public static T Parse<T>(string text)
            where T : new()
        {
            return string.IsNullOrEmpty(text) ? new T() : JsonConvert.DeserializeObject<T>(text, MessageBase.DefaultConverters) ?? new T();
        }

        public static byte[] Write(object body) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, MessageBase.DefaultConverters));
    }

    public abstract class JsonRequest<TBody> : RequestMessage
        where TBody : new()
    {
        protected JsonRequest(GenericMessage message)
            : base(message)
        {
            Body = JsonBody.Parse<TBody>(BodyString);
        }

        protected JsonRequest(string name, string routingParam)
            : base(name, "application/json", routingParam)
        {
            Body = new TBody();
        }

        [JsonIgnore]
        public TBody Body { get; }

        protected override byte[] GetMessageBodyAsBytes() => JsonBody.Write(Body);
    }

    public abstract class JsonResponse<TBody> : ResponseMessage
        where TBody : new()
    {
        protected JsonResponse(GenericMessage message)
            : base(message)
        {
            Body = JsonBody.Parse<TBody>(BodyString);
        }

        protected JsonResponse(string name, Interfaces.IRoutingSource request)
            : base(name, "application/json", request.ReplyTo)
        {
            CorrelationId = request.CorrelationId;
            Body = new TBody();
        }

        [JsonIgnore]
        public TBody Body { get; }

        protected override byte[] GetMessageBodyAsBytes() => JsonBody.Write(Body);
    }

    public abstract class JsonBroadcast<TBody> : BroadcastMessage
        where TBody : new()
    {
        protected JsonBroadcast(GenericMessage message)
            : base(message)
        {
            Body = JsonBody.Parse<TBody>(BodyString);
        }

        protected JsonBroadcast(string name)
            : base(name, "application/json")
        {
            Body = new TBody();
        }

        [JsonIgnore]
        public TBody Body { get; }

        protected override byte[] GetMessageBodyAsBytes() => JsonBody.Write(Body);
    }

    public abstract class JsonRouted<TBody> : RoutedMessage
        where TBody : new()
    {
        protected JsonRouted(GenericMessage message)
            : base(message)
        {
            Body = JsonBody.Parse<TBody>(BodyString);
        }

        protected JsonRouted(string name, string routingParam)
            : base(name, "application/json", routingParam)
        {
            Body = new TBody();
        }

        [JsonIgnore]
        public TBody Body { get; }

        protected override byte[] GetMessageBodyAsBytes() => JsonBody.Write(Body);
    }
}
