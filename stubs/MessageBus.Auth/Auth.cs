// Stand-in for the message bus library's authentication types (not available here).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.MessageBus.Auth
{
    /// <summary>The outcome of authenticating a key: status, the caller's policies and workspaces.</summary>
    public class AuthResult
    {
        private readonly List<AuthWorkspace> _workspaces;

        public AuthResult(AuthStatus status, IEnumerable<AuthPolicy> policies, AuthWorkspace defaultWorkspace, IEnumerable<AuthWorkspace> workspaces)
        {
            Status = status;
            Policies = policies.ToList();
            DefaultWorkspace = defaultWorkspace;
            _workspaces = workspaces.ToList();
        }

        public enum AuthStatus
        {
            OK,
            Unauthorized
        }

        public static AuthResult Unauthorized { get; } =
            new AuthResult(AuthStatus.Unauthorized, Enumerable.Empty<AuthPolicy>(), null, Enumerable.Empty<AuthWorkspace>());

        public AuthStatus Status { get; }

        public IReadOnlyList<AuthPolicy> Policies { get; }

        public AuthWorkspace DefaultWorkspace { get; }

        /// <summary>The workspace with this id, or null when the caller does not know it.</summary>
        public AuthWorkspace GetWorkspace(string workspaceId) => _workspaces.FirstOrDefault(w => w.Id == workspaceId);
    }

    public class AuthWorkspace
    {
        [JsonConstructor]
        public AuthWorkspace(string id, string name, bool enabled, bool isDefault)
        {
            Id = id;
            Name = name;
            Enabled = enabled;
            IsDefault = isDefault;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("enabled")]
        public bool Enabled { get; }

        [JsonProperty("isDefault")]
        public bool IsDefault { get; }
    }

    public class AuthPolicy
    {
        [JsonConstructor]
        public AuthPolicy(IEnumerable<AuthStatement> statements)
        {
            Statements = statements.ToList();
        }

        [JsonProperty("statements")]
        public IReadOnlyList<AuthStatement> Statements { get; }
    }

    /// <summary>Grants actions on resources in one workspace; "*" stands for all.</summary>
    public class AuthStatement
    {
        [JsonConstructor]
        public AuthStatement(IEnumerable<string> actions, IEnumerable<string> resources, string workspace)
        {
            Actions = actions.ToList();
            Resources = resources.ToList();
            Workspace = workspace;
        }

        [JsonProperty("actions")]
        public IReadOnlyList<string> Actions { get; }

        [JsonProperty("resources")]
        public IReadOnlyList<string> Resources { get; }

        [JsonProperty("workspace")]
        public string Workspace { get; }
    }

    /// <summary>The user service as the framework reaches it.</summary>
    public interface IUserServicesFacade
    {
        AuthWorkspace GetGlobalDefaultWorkspace(string apiKey);

        IEnumerable<AuthWorkspace> GetAllWorkspaces(string sessionKey);

        string GetSessionKey(string apiKey, IEnumerable<AuthPolicy> policies);
    }

    /// <summary>Turns the key in a message header into an <see cref="AuthResult"/>.</summary>
    public interface IAuthHandler
    {
        AuthResult Authenticate(string apiKey);
    }
}
