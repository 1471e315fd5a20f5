// Stand-in for the message bus library's queue subscriber (not available here).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>
    /// One queue on the bus. Its consumers authenticate each message's key, reply Unauthorized to a
    /// request with an unknown key, and hand the others to the callback registered for the name.
    /// </summary>
    public sealed class MessageSubscriber : IDisposable
    {
        private readonly InProcessMessageBus _bus;
        private readonly int _consumers;
        private readonly IAuthHandler _authHandler;
        private readonly ITraceLogger _traceLogger;
        private readonly ConcurrentDictionary<string, Action<GenericMessage>> _callbacks = new ConcurrentDictionary<string, Action<GenericMessage>>();
        private readonly Channel<GenericMessage> _channel = Channel.CreateUnbounded<GenericMessage>();
        private Task[] _workers = Array.Empty<Task>();

        public MessageSubscriber(InProcessMessageBus bus, string queueName, int consumers, IAuthHandler authHandler, ITraceLogger traceLogger)
        {
            _bus = bus;
            QueueName = queueName;
            _consumers = Math.Max(1, consumers);
            _authHandler = authHandler;
            _traceLogger = traceLogger;
        }

        public string QueueName { get; }

        public void Register(string messageName, Action<GenericMessage> callback) => _callbacks[messageName] = callback;

        internal bool Handles(string messageName) => _callbacks.ContainsKey(messageName);

        /// <summary>Joins the bus and starts the consumers.</summary>
        public void Start()
        {
            _bus.Join(this);
            _workers = Enumerable.Range(0, _consumers).Select(_ => Task.Run(ConsumeAsync)).ToArray();
        }

        internal void Enqueue(GenericMessage message) => _channel.Writer.TryWrite(message);

        private async Task ConsumeAsync()
        {
            await foreach (var message in _channel.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                try
                {
                    Dispatch(message);
                }
                catch (Exception ex)
                {
                    _traceLogger.Error($"Unhandled exception while handling {message.MessageName}: {ex}");
                }
            }
        }

        private void Dispatch(GenericMessage message)
        {
            if (_authHandler != null)
            {
                message.AuthResult = _authHandler.Authenticate(message.Header?.ApiKey);
                if (!string.IsNullOrEmpty(message.Header?.ApiKey) && message.AuthResult.Status != AuthResult.AuthStatus.OK)
                {
                    RejectUnauthorized(message);
                    return;
                }
            }

            if (_callbacks.TryGetValue(message.MessageName, out var callback))
            {
                callback(message);
            }
        }

        private void RejectUnauthorized(GenericMessage message)
        {
            _traceLogger.Error($"Rejected {message.MessageName}: unknown API key.");
            if (message.Kind != MessageKind.Request || message.ReplyTo == null)
            {
                return;
            }

            var name = message.MessageName.EndsWith("Request", StringComparison.Ordinal)
                ? message.MessageName[..^"Request".Length] + "Response"
                : message.MessageName;
            _bus.Send(new GenericMessage
            {
                MessageName = name,
                Kind = MessageKind.Response,
                ReplyTo = message.ReplyTo,
                CorrelationId = message.CorrelationId,
                ContentType = "application/json",
                BodyBytes = System.Text.Encoding.UTF8.GetBytes("{}"),
                Error = new Error(WebServicesErrorCodes.Unauthorized)
            });
        }

        public void Dispose()
        {
            _bus.Leave(this);
            _channel.Writer.TryComplete();
        }
    }
}
