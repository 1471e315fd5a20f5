using System.Collections.Generic;

using MongoDB.Driver;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Auth;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;

namespace NationalInstruments.Skyline.TagRuleEngine.Interfaces
{
    /// <summary>
    /// Provides methods to create and access valid tag rules.
    /// </summary>
    public interface IRuleStore
    {
        /// <summary>
        /// Sets the Rule store's configuration using key-value pairs specifed in <paramref name="tagRuleSection"/>.
        /// </summary>
        /// <param name="tagRuleSection">
        /// Dictionary containing key-value pairs parsed from the a section of the Rule Engine config file
        /// corresponding to the Rule Store configuration.
        /// </param>
        /// <returns>
        /// <see cref="Error.None"/> if the Rule Store's configuration is successfully configured, otherwise an error object specifying
        /// the reason for failure.
        /// </returns>
        Error TrySetConfiguration(Dictionary<string, string> tagRuleSection);

        /// <summary>
        /// Creates a new tag rule.
        /// </summary>
        /// <param name="request">
        /// Request object containing InputMapping, InputCondition, OutputMapping, and workspace where the rule should be created.
        /// </param>
        /// <returns>
        /// Returns a <see cref="RuleRecord"/> object on successful execution and an <see cref="Error"/> otherwise.
        /// </returns>
        ResultTuple<RuleRecord> CreateRule(TagRuleEngineCreateRuleRequest request);

        /// <summary>
        /// Updates an existing rule identified by <paramref name="request"/>RuleId.
        /// </summary>
        /// <param name="request">
        /// Request object containing RuleId, InputMapping, InputCondition, OutputMapping and Description for Updating the rule.
        /// </param>
        /// <returns>
        /// Returns a <see cref="RuleRecord"/> object on successful execution and an <see cref="Error"/> otherwise.
        /// </returns>
        ResultTuple<RuleRecord> UpdateRule(TagRuleEngineUpdateRuleRequest request);

        /// <summary>
        /// Toggles rule enabled status to '<paramref name="request"/>.Enable'.
        /// </summary>
        /// <param name="request">
        /// Request object containing a list os RuleIds whose enabled status is to be toggled.
        /// </param>
        /// <param name="modifiedRules">
        /// List of modified rules(updated rule record)
        /// </param>
        /// <param name="toggled">
        /// List of rules that were successfully toggled
        /// </param>
        /// <param name="notFound">
        /// List of rules not found
        /// </param>
        /// <returns>
        /// Returns an <see cref="Error.None"/> containing updated rule record on successful execution and an <see cref="Error"/> otherwise.
        /// </returns>
        Error ToggleRules(TagRuleEngineToggleRulesRequest request, out List<RuleRecord> modifiedRules, out List<string> toggled, out List<string> notFound);

        /// <summary>
        ///  Returns the rule identified by <paramref name="request"/>.RuleId.
        /// </summary>
        /// <param name="request">
        /// Request object containing RuleId to be returned through Get.
        /// </param>
        /// <returns>
        /// Returns a <see cref="RuleRecord"/> object on successful execution and an <see cref="Error"/> otherwise.
        /// </returns>
        ResultTuple<RuleRecord> GetRule(TagRuleEngineGetRuleRequest request);

        /// <summary>
        /// Returns only rules whose resources appear in allowedResources. totalCount is an out
        /// value set alongside the returned rules, separate from the sequence itself, so callers
        /// should read it rather than counting the result. For example, a query can return 10 rules
        /// while totalCount reports 57.
        /// </summary>
        ResultTuple<IEnumerable<RuleRecord>> QueryRules(TagRuleEngineQueryRulesRequest request, IEnumerable<ResourceId> allowedResources, out int totalCount);

        /// <summary>
        /// Deletes the certain number of rules sepcified in the Request
        /// </summary>
        /// <param name="request">The ID's of the rules to delete</param>
        /// <returns>Error result showing all of the RuleRecords that were successefully deleted</returns>
        Error DeleteRules(TagRuleEngineDeleteRulesRequest request);

        /// <summary>
        /// Return all rules in the rule store
        /// </summary>
        /// <returns>IEnumerable of all rules</returns>
        IEnumerable<RuleRecord> GetAllRules();

        /// <summary>
        /// Duplicates rules based on ruleId to a workspace.
        /// Additionally, add the word 'Copy' to the name along with numbers for uniqueness.
        /// </summary>
        /// <param name="ruleIds">List of ruleIds to duplicate</param>
        /// <param name="workspace">Workspace to duplicate the rule to</param>
        /// <returns>A dictionary with ruleIds as keys and duplicate RuleRecord as values</returns>
        IDictionary<string, ResultTuple<RuleRecord>> DuplicateRules(IEnumerable<string> ruleIds, string workspace);
        
        /// <summary>
        /// Gets Previously registered predefined rules from workspaces in rule engine
        /// </summary>
        /// <returns>
        /// All workspace IDs for which atleast one rule was previously registered by the rule engine
        /// returns error with corresponding message in case of any exceptions encountered.
        /// </returns>
        ResultTuple<List<string>> GetWorkspaceIdsWithPreviouslyCreatedPredefinedRules();

        /// <summary>
        /// Adds workspace id for which atleast one predefined rule is registered for in rule engine
        /// This id will be picked up in the subsequent restarts so that a duplicate set of predefined
        /// rules are not created
        /// </summary>
        /// <param name="workspaceIds">
        /// Workspaces ids for which atleast one predefined rule is registered for in rule engine
        /// </param>
        /// <returns>
        /// returns error with corresponding message in case of any exceptions encountered.
        /// </returns>
        Error AddWorkspaceIdsWithPreviouslyCreatedPredefinedRules(IEnumerable<string> workspaceIds);
    }
}
