// Stand-in for the Skyline utilities library's systems management client (not available here).
using System;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.SystemsManagementMessages;

namespace NationalInstruments.Skyline.SkylineUtilities.SystemsManagement
{
    public interface ISystemAliasResolver
    {
        bool TryResolveSystemAlias(string minionId, string sessionKey, out string system);
    }

    /// <summary>
    /// Whether the systems management service is answering: after it fails to reply, it is taken
    /// as down for a minute, so callers do not wait on every request.
    /// </summary>
    public class SystemsManagementLivenessProbe
    {
        private static readonly TimeSpan Backoff = TimeSpan.FromMinutes(1);
        private DateTime _downUntil = DateTime.MinValue;

        public SystemsManagementLivenessProbe(IAmqpServiceCommunicator communicator)
        {
        }

        public bool IsAlive => DateTime.UtcNow >= _downUntil;

        public void ReportNoReply() => _downUntil = DateTime.UtcNow + Backoff;
    }

    /// <summary>Looks up a system's alias by its minion id in the systems management service.</summary>
    public class SystemAliasResolver : ISystemAliasResolver
    {
        private readonly ITraceLogger _traceLogger;
        private readonly IAmqpServiceCommunicator _communicator;
        private readonly SystemsManagementLivenessProbe _probe;

        public SystemAliasResolver(ITraceLogger traceLogger, IAmqpServiceCommunicator communicator, SystemsManagementLivenessProbe probe)
        {
            _traceLogger = traceLogger;
            _communicator = communicator;
            _probe = probe;
        }

        public bool TryResolveSystemAlias(string minionId, string sessionKey, out string system)
        {
            system = null;
            if (string.IsNullOrEmpty(minionId) || !_probe.IsAlive)
            {
                return false;
            }

            var request = new SystemsManagementGetSystemAliasRequest(minionId) { Header = { ApiKey = sessionKey } };
            var response = _communicator.PublishRequest(request)?.ToSystemsManagementGetSystemAliasResponse();
            if (response == null)
            {
                _traceLogger.Error("The systems management service did not respond to an alias request.");
                _probe.ReportNoReply();
                return false;
            }

            system = response.HasError ? null : response.Body.Alias;
            return !string.IsNullOrEmpty(system);
        }
    }
}
