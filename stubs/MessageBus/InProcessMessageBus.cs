// Stand-in for the message broker: an in-process bus that carries messages between queues by name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>
    /// Requests and routed messages go to the queue named by their routing parameter, broadcasts to
    /// every queue that subscribes to their name, responses to a waiting publisher or to the queue
    /// named by their ReplyTo.
    /// </summary>
    public sealed class InProcessMessageBus
    {
        private readonly ConcurrentDictionary<string, MessageSubscriber> _queues = new ConcurrentDictionary<string, MessageSubscriber>();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<GenericMessage>> _waiting = new ConcurrentDictionary<string, TaskCompletionSource<GenericMessage>>();
        private readonly ConcurrentDictionary<string, MessageConversion> _lvConversions = new ConcurrentDictionary<string, MessageConversion>();

        public static InProcessMessageBus Default { get; } = new InProcessMessageBus();

        /// <summary>How long a synchronous request waits for its reply.</summary>
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(10);

        internal void Join(MessageSubscriber queue) => _queues[queue.QueueName] = queue;

        internal void Leave(MessageSubscriber queue) => _queues.TryRemove(new KeyValuePair<string, MessageSubscriber>(queue.QueueName, queue));

        /// <summary>The queues that handle a message name.</summary>
        public IEnumerable<string> SubscribersOf(string messageName)
        {
            return _queues.Values.Where(q => q.Handles(messageName)).Select(q => q.QueueName).ToList();
        }

        public void AddLvConversions(IEnumerable<ILvConversion> conversions)
        {
            foreach (var pair in conversions.SelectMany(c => c.Conversions))
            {
                _lvConversions[pair.Key] = pair.Value;
            }
        }

        public MessageConversion GetLvConversion(string messageName)
        {
            return _lvConversions.TryGetValue(messageName, out var conversion) ? conversion : null;
        }

        public void Send(GenericMessage message)
        {
            switch (message.Kind)
            {
                case MessageKind.Response:
                    if (message.CorrelationId != null && _waiting.TryRemove(message.CorrelationId, out var waiter))
                    {
                        waiter.TrySetResult(message);
                    }
                    else
                    {
                        Deliver(message.ReplyTo, message);
                    }

                    break;
                case MessageKind.Broadcast:
                    foreach (var queue in _queues.Values.Where(q => q.Handles(message.MessageName)))
                    {
                        queue.Enqueue(message.Copy());
                    }

                    break;
                default:
                    Deliver(message.RoutingParam, message);
                    break;
            }
        }

        /// <summary>Sends a request and waits for its reply; null after the time-out.</summary>
        public GenericMessage Request(GenericMessage request)
        {
            request.CorrelationId ??= Guid.NewGuid().ToString("N");
            var waiter = new TaskCompletionSource<GenericMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            _waiting[request.CorrelationId] = waiter;
            Send(request);
            if (waiter.Task.Wait(ReplyTimeout))
            {
                return waiter.Task.Result;
            }

            _waiting.TryRemove(request.CorrelationId, out _);
            return null;
        }

        private void Deliver(string queueName, GenericMessage message)
        {
            if (queueName != null && _queues.TryGetValue(queueName, out var queue))
            {
                queue.Enqueue(message);
            }
        }
    }
}
