using System;
using System.Collections.Generic;

using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Http.Requests;
using NationalInstruments.Skyline.TagRuleEngine.Http.Responses;

namespace NationalInstruments.Skyline.TagRuleEngine.Interfaces
{
    /// <summary>
    /// Rule manager that the message bus request handlers call into. It owns resources released
    /// through Dispose, so callers must dispose it when the service stops.
    /// </summary>
    public interface IRuleManager : IDisposable
    {
        //Internal implementations of the request handlers
        TagRuleEngineCreateRuleResponse CreateRule(TagRuleEngineCreateRuleRequest request);
        /// <summary>
        /// Same as the single-argument overload but with the caller's authentication result, so the
        /// outcome can reflect the caller's permissions on the target workspace.
        /// </summary>
        TagRuleEngineCreateRuleResponse CreateRule(TagRuleEngineCreateRuleRequest request, AuthResult authResult);

        /// <summary>
        /// Takes the authentication result of the caller so the update can be checked against the
        /// caller's permissions before the stored rule is changed.
        /// </summary>
        TagRuleEngineUpdateRuleResponse UpdateRule(TagRuleEngineUpdateRuleRequest request, AuthResult authResult);

        /// <summary>
        /// Toggle certain number of rules Specified in request if delegating authentication is enabled then returns ResultTuple of ToggleRulesResponse else NotAuthenticated.
        /// </summary>
        /// <param name="request">request containing particular rules IDs to be toggled</param>
        /// <param name="authResult">authentication result coming from the Message bus</param>
        /// <returns>ResultTuple stating number of rules modified or return Not Authenticated</returns>
        ResultTuple<HttpToggleRulesResponse> ToggleRules(TagRuleEngineToggleRulesRequest request, AuthResult authResult);

        /// <summary>
        /// Fetches a single rule by the id in the request; the authentication result decides
        /// whether the caller may see it.
        /// </summary>
        TagRuleEngineGetRuleResponse GetRule(TagRuleEngineGetRuleRequest request, AuthResult authResult);

        /// <summary>
        /// Overload without an authentication result; the other overload accepts the caller's
        /// authentication result.
        /// </summary>
        TagRuleEngineQueryRulesResponse QueryRules(TagRuleEngineQueryRulesRequest request);
        /// <summary>
        /// Query that also receives the caller's authentication result, so the rules returned can
        /// reflect what the caller may access.
        /// </summary>
        TagRuleEngineQueryRulesResponse QueryRules(TagRuleEngineQueryRulesRequest request, AuthResult authResult);

        /// <summary>
        /// Deletes certain number of rules specified in request. Returns ResultTuple of Response indicating Bad request, Not Authenticated, succesfully removed ruleids or ResourceNotFound.
        /// </summary>
        /// <param name="request">The ID's of the rules to delete</param>
        /// <param name="authResult">authResult flag indicating permisssion to perform the action</param>
        /// <returns> Response with ResultTuple... BadRequest/NotAuthenticated/RemovedRuleID (if succesful)/ResourceNotFound </returns>
        ResultTuple<HttpDeleteRulesResponse> DeleteRules(TagRuleEngineDeleteRulesRequest request, AuthResult authResult);

        /// <summary>
        /// Copies the requested rules into another workspace. Unlike toggle and delete, the
        /// response is returned directly and not wrapped in a ResultTuple.
        /// </summary>
        HttpDuplicateRulesResponse DuplicateRules(HttpDuplicateRulesRequest request, AuthResult authResult);
        /// <summary>
        /// Handle Tag updates for new tags which are just created, find rules which would be impacted by the tag values and evaluate the rules
        /// </summary>
        /// <param name="tagUpdates">Tag updates data for which the logic would be applied</param>
        /// <returns>Error containing results of the logic</returns>
        Error HandleNewTagsCreated(List<SkylineMessageLibrary.TagMessageObjects.UpdateWithAggregatesAndMetadata> tagUpdates);

        /// <summary>
        /// Fetches all the workspace-ids for which predefined rules have been registered earlier.
        /// It helps the rule-engine in not registering the predefined rules for the same workspace
        /// id more than once.
        /// </summary>
        /// <returns>All workspace-ids for which predefined rules were registered previously</returns>
        ResultTuple<List<string>> GetWorkspaceIdsWithPreviouslyCreatedPredefinedRules();

        /// <summary>
        /// Adds unique workspace ids to the repository for per predefined rules of which are registered in
        /// this rules engine. If the workspace id already exists in the repository no duplicate will be added.
        /// </summary>
        /// <param name="workspaceIds">The workspace ids for which predefined rules are registered</param>
        /// <returns>Error returned when adding works are not possible</returns>
        Error AddWorkspaceIdsWithPreviouslyCreatedPredefinedRules(IEnumerable<string> workspaceIds);

        /// <summary>
        /// Evaluate only relative time rules in the workspace
        /// </summary>
        void EvaluateRelativeTimeRules();
    }
}
