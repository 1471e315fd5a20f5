// Stand-in for the Skyline utilities library's user-service client (not available here).
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineUtilities.Utility;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>
    /// A factory builds user-service clients that differ only in attempt count: one for Create, ten
    /// for the long-wait variant. Each facade call reads UserServicesStandIn.Current anew inside
    /// the attempt and hands it to Retry.Run with a three-second gap and a handler that logs each
    /// failure. AmqpServiceCommunicator forwards requests to its message service's synchronous
    /// publish.
    /// </summary>
    public interface IUserServicesFacadeFactory
    {
        IUserServicesFacade Create();

        IUserServicesFacade CreateWithLongWaitAndRetryPolicy();
    }

    public class UserServicesFacadeFactory : IUserServicesFacadeFactory
    {
        private readonly ITraceLogger _traceLogger;

        public UserServicesFacadeFactory(ITraceLogger traceLogger)
        {
            _traceLogger = traceLogger;
        }

        public IUserServicesFacade Create() => new UserServicesFacade(_traceLogger, 1);

        /// <summary>A client that tries up to 10 times, 3 seconds apart, while the user service is not up.</summary>
        public IUserServicesFacade CreateWithLongWaitAndRetryPolicy() => new UserServicesFacade(_traceLogger, 10);
    }

    /// <summary>Calls the user service (in this process, <see cref="UserServicesStandIn"/>).</summary>
    internal sealed class UserServicesFacade : IUserServicesFacade
    {
        private readonly ITraceLogger _traceLogger;
        private readonly int _attempts;

        public UserServicesFacade(ITraceLogger traceLogger, int attempts)
        {
            _traceLogger = traceLogger;
            _attempts = attempts;
        }

        public AuthWorkspace GetGlobalDefaultWorkspace(string apiKey) => Call(s => s.GetGlobalDefaultWorkspace(apiKey));

        public IEnumerable<AuthWorkspace> GetAllWorkspaces(string sessionKey) => Call(s => s.GetAllWorkspaces(sessionKey));

        public string GetSessionKey(string apiKey, IEnumerable<AuthPolicy> policies) => Call(s => s.GetSessionKey(apiKey, policies));

        private T Call<T>(Func<UserServicesStandIn, T> call)
        {
            return Retry.Run(_attempts, TimeSpan.FromSeconds(3), () =>
            {
                var service = UserServicesStandIn.Current
                    ?? throw new InvalidOperationException("The user service is not available.");
                return call(service);
            }, ex => _traceLogger.Error($"{ex.Message} Trying again."));
        }
    }

    /// <summary>Synchronous request and reply over a service's message service.</summary>
    public class AmqpServiceCommunicator : IAmqpServiceCommunicator
    {
        private readonly MessageService _messageService;

        public AmqpServiceCommunicator(MessageSubscriber workSubscriber, MessageSubscriber instanceSubscriber, MessageService messageService)
        {
            _messageService = messageService;
        }

        public GenericMessage PublishRequest(RequestMessage request) => _messageService.PublishSynchronousMessage(request);
    }
}
