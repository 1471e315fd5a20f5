// Stand-in for the service framework that hosts a service on the message bus (not available here).
using System;
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.MessageBus.Utility;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using NationalInstruments.Skyline.SkylineUtilities;

namespace NationalInstruments.Skyline.Shared.Service
{
    public class ManagedServiceBuilder
    {
        public ManagedServiceBuilder(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }

        public int NumberOfWorkConsumers { get; set; } = 1;

        public bool NoConfigurationRequest { get; set; }

        public List<string> ConfigurationSections { get; set; } = new List<string>();

        public MessageSubscriberBuilder WorkSubscriberBuilder { get; set; }
    }

    public class MessageSubscriberBuilder
    {
        public MessageSubscriberBuilder(string queueName)
        {
            QueueName = queueName;
        }

        public string QueueName { get; }

        public Func<ITraceLoggerProvider, IAuthHandler> CreateAuthHandler { get; set; }
    }

    /// <summary>
    /// A service on the bus. Initialize reads its configuration sections, hands them to
    /// TrySetConfiguration, and only then starts the work consumers; a configuration error is logged,
    /// kept in <see cref="ConfigurationError"/> and sets the shutdown event.
    /// </summary>
    public abstract class ManagedServiceBase : IDisposable, ITraceLoggerProvider
    {
        private readonly ManagedServiceBuilder _builder;
        private readonly ManualResetEvent _shutdownEvent;

        protected ManagedServiceBase(ManagedServiceBuilder builder, ManualResetEvent shutdownEvent)
        {
            _builder = builder;
            _shutdownEvent = shutdownEvent;
            var bus = InProcessMessageBus.Default;
            TraceLogger = new TraceLogger(builder.ServiceName);
            MessageService = new MessageService(bus, builder.ServiceName, TraceLogger);
            var workQueue = builder.WorkSubscriberBuilder;
            WorkSubscriber = new MessageSubscriber(bus, workQueue?.QueueName ?? builder.ServiceName, builder.NumberOfWorkConsumers,
                workQueue?.CreateAuthHandler?.Invoke(this), TraceLogger);
            InstanceSubscriber = new MessageSubscriber(bus, $"{builder.ServiceName}.instance.{Guid.NewGuid():N}", 1, null, TraceLogger);
        }

        public ITraceLogger TraceLogger { get; }

        public MessageService MessageService { get; }

        public MessageSubscriber WorkSubscriber { get; }

        public MessageSubscriber InstanceSubscriber { get; }

        public Error ConfigurationError { get; private set; }

        protected abstract Error TrySetConfiguration(List<SectionKeyValues> sections);

        protected void RegisterWorkSubscriberCallback(Type messageType, Action<GenericMessage> callback)
        {
            WorkSubscriber.Register(MessageNames.Of(messageType), callback);
        }

        protected void Initialize()
        {
            if (!_builder.NoConfigurationRequest)
            {
                var error = TrySetConfiguration(ConfigurationManagerService.ReadSections(_builder.ConfigurationSections));
                if (error != null)
                {
                    TraceLogger.Error($"The service could not be configured: {error}");
                    ConfigurationError = error;
                    _shutdownEvent.Set();
                    return;
                }
            }

            WorkSubscriber.Start();
            InstanceSubscriber.Start();
            TraceLogger.Info($"{_builder.ServiceName} is ready.");
        }

        protected void PublishResponse(ResponseMessage response) => MessageService.PublishResponse(response);

        protected void PublishRoutedMessage(RoutedMessage message) => MessageService.PublishRoutedMessage(message);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                WorkSubscriber.Dispose();
                InstanceSubscriber.Dispose();
                MessageService.Dispose();
            }
        }
    }
}
