using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TagRuleEngine.Interfaces
{
    public interface IAuthenticationFacade
    {
        string GetNotificationSessionKey();

        string GetAlarmSessionKey();

        string GetSystemsReadMetadataAndReadGrainsSessionKey();

        /// <summary>
        /// The session key depends on the rule, so tag queries and evaluation can be keyed per
        /// rule.
        /// </summary>
        string GetQueryTagsAndEvaluateRuleSessionKey(RuleRecord rule);

        /// <summary>
        /// Intended, like GetAllWorkspacesForMigration, for use during migration only.
        /// </summary>
        string GetGlobalDefaultWorkspaceIdForMigration();

        /// <summary>
        /// Retrieves all workspaces that exist for this system. This call should only be used during migration.
        /// </summary>
        IEnumerable<AuthWorkspace> GetAllWorkspacesForMigration();
    }
}
