using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TagRuleEngine.Interfaces
{
    /// <summary>
    /// An interface to abstract away the details of creating and deleting alarm instances in the alarm service
    /// </summary>
    public interface IAlarmInstanceManager
    {
        /// <summary>
        /// A message service for sending messages across the message bus for alarm actions
        /// </summary>
        IMessageService MessageService { get; }

        /// <summary>
        /// Create an alarm instance from a rule, tag, and a value that evaluated the rule to true
        /// </summary>
        /// <param name="rule"> Rule used to create the alarm </param>
        /// <param name="tag"> Tag used to create the alarm</param>
        /// <param name="value"> Value which evaluated the rule to true and will prompt a new alarm to be created</param>
        /// <param name="ruleEvaluationResult">The rule evaluation result</param>
        /// <param name="apiKey"> API key the current request is using to call other services </param>
        void CreateOrUpdateAlarmInstance(RuleRecord rule, Tag tag, TimestampedValueWithAggregate value, RuleEvaluationResult ruleEvaluationResult, string apiKey);

        /// <summary>
        /// Function that deletes alarm instances that were created from a rule
        /// </summary>
        /// <param name="ruleIds"> Rules that the alarm instances being deleted came from </param>
        /// <param name="deletionOption"> Indicates which alarm instances should be deleted versus preserved (for example, acknowledged alarms)</param>
        /// <param name="apiKey"> API key the current request is using to call other services </param>
        Error DeleteCreatedAlarmInstances(IEnumerable<string> ruleIds, DeletionOption deletionOption, string apiKey);

        /// <summary>
        /// Deletes the entire alarm instance history for alarms triggered from a rule and creates a new CLEARED alarm instance to represent a state update.
        /// </summary>
        /// <param name="oldRule"> The rule to clear </param>
        /// <param name="apiKey"> API key the current request is using to call other services </param>
        Error ForceClearInstancesAfterRuleUpdate(RuleRecord oldRule, string apiKey);
    }
}
