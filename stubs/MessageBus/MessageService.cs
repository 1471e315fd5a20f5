// Stand-in for the message bus library's publisher (not available here).
using System;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.MessageBus.Utility;

namespace NationalInstruments.Skyline.MessageBus
{
    public interface IMessageService
    {
        void PublishRequest(RequestMessage request);

        GenericMessage PublishSynchronousMessage(RequestMessage request);
    }

    /// <summary>
    /// Publishes a service's messages. Replies to fire-and-forget requests arrive on the service's
    /// own reply queue and go to the callback registered for their name.
    /// </summary>
    public class MessageService : IMessageService, IDisposable
    {
        private readonly InProcessMessageBus _bus;
        private readonly string _serviceName;
        private readonly MessageSubscriber _replies;

        public MessageService(InProcessMessageBus bus, string serviceName, ITraceLogger traceLogger)
        {
            _bus = bus;
            _serviceName = serviceName;
            _replies = new MessageSubscriber(bus, $"{serviceName}.replies.{Guid.NewGuid():N}", 1, null, traceLogger);
            _replies.Start();
        }

        public void RegisterCallback(Type messageType, Action<GenericMessage> callback)
        {
            _replies.Register(MessageNames.Of(messageType), callback);
        }

        public void PublishRequest(RequestMessage request)
        {
            var generic = ToRequest(request);
            generic.CorrelationId ??= Guid.NewGuid().ToString("N");
            _bus.Send(generic);
        }

        public GenericMessage PublishSynchronousMessage(RequestMessage request)
        {
            return _bus.Request(ToRequest(request));
        }

        public void PublishResponse(ResponseMessage response) => _bus.Send(response.ToGenericMessage());

        public void PublishBroadcast(BroadcastMessage broadcast) => _bus.Send(broadcast.ToGenericMessage());

        public void PublishRoutedMessage(RoutedMessage message)
        {
            var generic = message.ToGenericMessage();
            generic.Source = _serviceName;
            _bus.Send(generic);
        }

        public void Dispose() => _replies.Dispose();

        private GenericMessage ToRequest(RequestMessage request)
        {
            var generic = request.ToGenericMessage();
            generic.ReplyTo = _replies.QueueName;
            return generic;
        }
    }
}
