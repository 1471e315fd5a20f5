// Stand-in for the service framework's authentication of bus messages (not available here).
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.Shared.Service
{
    public interface ITraceLoggerProvider
    {
        ITraceLogger TraceLogger { get; }
    }

    /// <summary>Authenticates a message's API or session key with the user service.</summary>
    public class ApiKeyAuthHandler : IAuthHandler
    {
        private readonly ITraceLoggerProvider _traceLoggerProvider;

        public ApiKeyAuthHandler(ITraceLoggerProvider traceLoggerProvider)
        {
            _traceLoggerProvider = traceLoggerProvider;
        }

        public AuthResult Authenticate(string apiKey)
        {
            var service = UserServicesStandIn.Current;
            if (service == null)
            {
                _traceLoggerProvider.TraceLogger.Error("The user service is not available to authenticate a message.");
                return AuthResult.Unauthorized;
            }

            return service.Authenticate(apiKey);
        }
    }
}
