/*
 * Builds authorization policies for fixed sets of actions and exchanges them, together with a
 * stored API key, for session-key strings from a user-services facade. The migration methods go
 * through a second facade instance, and all other methods go through the first. Most policies
 * grant their actions on every resource in every workspace. The key for querying tags and
 * evaluating a rule is the exception: it is limited to that rule's workspace.
 */
namespace NationalInstruments.Skyline.TagRuleEngine
{
    using System.Collections.Generic;
    using MessageBus.Auth;
    using Interfaces;
    using DataObjects;

    /// <summary>
    /// Provide a simplified interface for Authorization APIs
    /// </summary>
    internal class AuthenticationFacade : IAuthenticationFacade
    {
        private readonly string _apiKey;
        private readonly IUserServicesFacade _userServicesFacade;
        /// <summary>
        /// Every method whose name ends in ForMigration calls this instance. All other methods call
        /// _userServicesFacade.
        /// </summary>
        private readonly IUserServicesFacade _userServicesFacadeForMigration;

        public AuthenticationFacade(string apiKey, IUserServicesFacade userServicesFacade, IUserServicesFacade userServicesFacadeForMigration)
        {
            _apiKey = apiKey;
            _userServicesFacade = userServicesFacade;
            _userServicesFacadeForMigration = userServicesFacadeForMigration;
        }

        /// <summary>
        /// Needs no session key; the API key alone is passed and only the Id of the returned
        /// workspace is kept.
        /// </summary>
        public string GetGlobalDefaultWorkspaceIdForMigration()
        {
            return _userServicesFacadeForMigration.GetGlobalDefaultWorkspace(_apiKey).Id;
        }

        /// <summary>
        /// The order of these two calls matters: a workspace:Read session key is obtained first,
        /// then used to list the workspaces.
        /// </summary>
        public IEnumerable<AuthWorkspace> GetAllWorkspacesForMigration()
        {
            var sessionKey = GetReadWorkspaceSessionKeyForMigration();
            return _userServicesFacadeForMigration.GetAllWorkspaces(sessionKey);
        }

        public string GetNotificationSessionKey()
        {
            var policies = GetPoliciesForAction(new[]
            {
                "notification:Create",
                "notification:Read",
            });

            return GetSessionKey(policies);
        }

        public string GetAlarmSessionKey()
        {
            var policies = GetPoliciesForAction(new[]
            {
                "alarm:Transition",
                "alarm:Delete",
                "alarm:Read",
            });

            return GetSessionKey(policies);
        }

        /// <summary>
        /// Unlike the other keys, both statements are scoped to rule.Workspace. The key grants
        /// alarm:Transition and tag:QueryTagValue on any resource, but only within that one
        /// workspace.
        /// </summary>
        public string GetQueryTagsAndEvaluateRuleSessionKey(RuleRecord rule)
        {
            var policies = new[]
            {
                new AuthPolicy(new[]
                {
                    new AuthStatement(new[] { "alarm:Transition" }, new[] { "*" }, rule.Workspace),
                    new AuthStatement(new[] { "tag:QueryTagValue" }, new[] { "*" }, rule.Workspace),
                }),
            };

            return GetSessionKey(policies);
        }

        public string GetSystemsReadMetadataAndReadGrainsSessionKey()
        {
            var policies = GetPoliciesForAction(new[]
            {
                "system:ReadMetadata",
                "system:ReadGrains",
            });

            // Has the same effect as the GetSessionKey helper, which calls the same facade with
            // the same API key.
            return _userServicesFacade.GetSessionKey(_apiKey, policies);
        }

        private string GetReadWorkspaceSessionKeyForMigration()
        {
            return GetSessionKeyForMigration(GetPoliciesForAction("workspace:Read"));
        }

        private string GetSessionKey(IEnumerable<AuthPolicy> policies)
        {
            return _userServicesFacade.GetSessionKey(_apiKey, policies);
        }

        private string GetSessionKeyForMigration(IEnumerable<AuthPolicy> policies)
        {
            return _userServicesFacadeForMigration.GetSessionKey(_apiKey, policies);
        }

        /// <summary>
        /// The params modifier lets callers pass either an array or a single action, as
        /// GetReadWorkspaceSessionKeyForMigration does. The result is one policy with one statement
        /// that allows those actions on every resource ("*") in every workspace ("*").
        /// </summary>
        private IEnumerable<AuthPolicy> GetPoliciesForAction(params string[] actions)
        {
            return new[]
            {
                new AuthPolicy(
                    new[]
                    {
                        new AuthStatement(actions, new[] { "*" }, "*"),
                    }),
            };
        }
    }
}
