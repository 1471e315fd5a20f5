// Stand-in for the systems management service: resolves minion ids to the system aliases in the
// stand-in settings.
using System.Collections.Generic;
using System.Net;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.Shared.Service;
using NationalInstruments.Skyline.SkylineMessageLibrary.SystemsManagementMessages;

namespace NationalInstruments.Skyline.SkylineUtilities.SystemsManagement
{
    public sealed class SystemsStandIn : BusStandIn
    {
        private static readonly ErrorCode SystemNotFound = ErrorCode.Register(
            "SystemsManagement", "SystemNotFound", "The system '{0}' was not found.", HttpStatusCode.NotFound);

        public SystemsStandIn(InProcessMessageBus bus, Dictionary<string, string> aliases)
            : base(SystemsManagementGetSystemAliasRequest.RoutingParam, bus)
        {
            Queue.Register(SystemsManagementGetSystemAliasRequest.Name, m =>
            {
                var request = m.ToSystemsManagementGetSystemAliasRequest();
                var found = aliases.TryGetValue(request.Body.MinionId ?? string.Empty, out var alias);
                Publisher.PublishResponse(new SystemsManagementGetSystemAliasResponse(request, alias, found ? null : new Error(SystemNotFound, request.Body.MinionId)));
            });
        }
    }
}
