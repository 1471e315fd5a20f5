// Stand-in for the message library of the systems management service (not available here).
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.SystemsManagementMessages
{
    public class SystemAliasQuery
    {
        [JsonProperty("minionId")]
        public string MinionId { get; set; }
    }

    [Message(Name = Name)]
    public class SystemsManagementGetSystemAliasRequest : JsonRequest<SystemAliasQuery>
    {
        public const string Name = "SystemsManagementGetSystemAliasRequest";
        public const string RoutingParam = "SystemsManagement";

        public SystemsManagementGetSystemAliasRequest(GenericMessage message)
            : base(message)
        {
        }

        public SystemsManagementGetSystemAliasRequest(string minionId)
            : base(Name, RoutingParam)
        {
            Body.MinionId = minionId;
        }
    }

    public class SystemAlias
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }
    }

    [Message(Name = Name)]
    public class SystemsManagementGetSystemAliasResponse : JsonResponse<SystemAlias>
    {
        public const string Name = "SystemsManagementGetSystemAliasResponse";

        public SystemsManagementGetSystemAliasResponse(GenericMessage message)
            : base(message)
        {
        }

        public SystemsManagementGetSystemAliasResponse(IRoutingSource request, string alias, Error error)
            : base(Name, request)
        {
            Body.Alias = alias;
            Error = error;
        }
    }

    public static class MessageExtensions
    {
        public static SystemsManagementGetSystemAliasRequest ToSystemsManagementGetSystemAliasRequest(this GenericMessage generic)
        {
            return generic.MessageName == SystemsManagementGetSystemAliasRequest.Name ? new SystemsManagementGetSystemAliasRequest(generic) : null;
        }

        public static SystemsManagementGetSystemAliasResponse ToSystemsManagementGetSystemAliasResponse(this GenericMessage generic)
        {
            return generic.MessageName == SystemsManagementGetSystemAliasResponse.Name ? new SystemsManagementGetSystemAliasResponse(generic) : null;
        }
    }
}
