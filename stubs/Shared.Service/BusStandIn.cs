// Base of the stand-ins for the other services on the message bus (see README).
using System;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.Shared.Service
{
    /// <summary>A stand-in service: one queue whose messages are authenticated, and a publisher for its replies.</summary>
    public abstract class BusStandIn : IDisposable, ITraceLoggerProvider
    {
        protected BusStandIn(string queueName, InProcessMessageBus bus)
        {
            TraceLogger = new TraceLogger(queueName);
            Publisher = new MessageService(bus, queueName, TraceLogger);
            Queue = new MessageSubscriber(bus, queueName, 1, new ApiKeyAuthHandler(this), TraceLogger);
        }

        public ITraceLogger TraceLogger { get; }

        protected MessageService Publisher { get; }

        protected MessageSubscriber Queue { get; }

        public void Start() => Queue.Start();

        public virtual void Dispose()
        {
            Queue.Dispose();
            Publisher.Dispose();
        }
    }
}
