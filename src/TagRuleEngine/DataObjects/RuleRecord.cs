using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using System;
using System.Collections.Generic;
using System.Linq;
using Alarm = NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    /// <summary>
    /// This class is a reflection of the Rule object in the Tag Rule Engine API controller, but is used
    /// for storing and persisting Rule information inside the Tag Rule Engine
    /// </summary>
    public class RuleRecord
    {
        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Id" path="///node()[not(self::example)]"/>
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.SearchPath" path="///node()[not(self::example)]"/>
        /// </summary>
        public string SearchPath { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.TagDataType" path="///node()[not(self::example)]"/>
        /// </summary>
        public TagDataType TagDataType { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Condition" path="///node()[not(self::example)]"/>
        /// </summary>
        public ConditionRecord Condition { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Conditions" path="///node()[not(self::example)]"/>
        /// </summary>
        public List<ConditionRecord> Conditions { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.NotificationStrategyIds" path="///node()[not(self::example)]"/>
        /// </summary>
        public List<string> NotificationStrategyIds { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Disabled" path="///node()[not(self::example)]"/>
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.UpdatedAt" path="///node()[not(self::example)]"/>
        /// </summary>
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.DisplayName" path="///node()[not(self::example)]"/>
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Description" path="///node()[not(self::example)]"/>
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.AlarmInstanceDisplayNameTemplate" path="///node()[not(self::example)]"/>
        /// </summary>
        public string AlarmInstanceDisplayNameTemplate { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.AlarmInstanceDescriptionTemplate" path="///node()[not(self::example)]"/>
        /// </summary>
        public string AlarmInstanceDescriptionTemplate { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Properties" path="///node()[not(self::example)]"/>
        /// </summary>
        /// <remarks> Each key in the DataObject serializes as a separate field, so it does not have to be BsonDocument </remarks>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Keywords" path="///node()[not(self::example)]"/>
        /// </summary>
        public List<string> Keywords { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Workspace" path="///node()[not(self::example)]"/>
        /// </summary>
        public string Workspace { get; set; }

        /// <summary>
        /// <inheritdoc cref="TagRuleEngineMessages.Rule.Version" path="///node()[not(self::example)]"/>
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Initialize this RuleRecord into a Rule for sending across the message bus
        /// </summary>
        /// <returns> The message bus response constructed from this RuleRecord</returns>
        public Rule ToRule()
        {
            // The rule-level notification strategy ids are merged into the single condition before
            // it is converted, so the returned conditions carry them; calling this repeatedly adds
            // no duplicates.
            AddRuleNotificationStrategyIdsToCondition();

            List<Condition> conditions;

            if (Conditions != null && Conditions.Any())
            {
                conditions = Conditions.Select(t => t.ToCondition()).ToList();

                if (Condition != null)
                {
                    conditions.Add(Condition.ToCondition());
                }
            }
            else
            {
                // When there are no Conditions, Condition is assumed non-null; Validate rejects a
                // rule with neither, but an unvalidated record would throw here.
                conditions = new List<Condition>() { Condition.ToCondition() };
            }

            // Keep the legacy single condition, falling back to the first condition when it is not set.
            Condition updatedCondition = Condition?.ToCondition();

            if (Condition == null)
            {
                // Without a single condition, the first entry of Conditions stands in as
                // Condition; this happens before the sort, so it is the first stored entry, not
                // the most severe.
                updatedCondition = conditions.First();
            }

            // Return the conditions ordered from highest to lowest severity
            conditions = conditions.OrderByDescending(t => t.SeverityLevel).ToList();

            return new Rule
            {
                Id = Id,
                SearchPath = SearchPath,
                TagDataType = TagDataType,
                Condition = updatedCondition,
                Conditions = conditions,
                NotificationStrategyIds = NotificationStrategyIds,
                Disabled = Disabled,
                UpdatedAt = UpdatedAt,
                DisplayName = DisplayName,
                Description = Description,
                AlarmInstanceDisplayNameTemplate = AlarmInstanceDisplayNameTemplate,
                AlarmInstanceDescriptionTemplate = AlarmInstanceDescriptionTemplate,
                Properties = Properties,
                Keywords = Keywords,
                Workspace = Workspace,
                Version = Version
            };
        }

        /// <summary>
        /// Validates that this RuleRecord is valid
        /// </summary>
        /// <returns> A message bus Error if this RuleRecord is invalid, or null if it is valid </returns>
        public Error Validate()
        {
            if (string.IsNullOrEmpty(SearchPath))
            {
                return new Error(ErrorCodes.TagRuleEngineMissingSearchPath);
            }

            if (TagDataType == TagDataType.None)
            {
                return new Error(ErrorCodes.TagRuleEngineMissingTagDataType);
            }

            // A rule needs at least one condition, either the single Condition or a non-empty
            // Conditions list.
            if (Condition == null && (Conditions == null || !Conditions.Any()))
            {
                return new Error(ErrorCodes.TagRuleEngineMissingCondition);
            }

            // Each condition is validated before the consistency checks, so a malformed condition
            // is reported ahead of a mixed definition.
            if (Condition != null)
            {
                Error conditionValidationError = Condition.Validate();

                if(conditionValidationError != null)
                {
                    return conditionValidationError;
                }
            }

            if (Conditions != null)
            {
                foreach (var condition in Conditions)
                {
                    Error conditionValidationError = condition.Validate();

                    if (conditionValidationError != null)
                    {
                        return conditionValidationError;
                    }
                }
            }

            // The single Condition and the Conditions list must not both be set.
            if(Condition != null && Conditions != null && Conditions.Any())
            {
                return new Error(ErrorCodes.TagRuleEngineInconsistentConditionDefinition);
            }

            // Rule-level notification strategy ids belong only with the single condition; with a
            // Conditions list, each condition holds its own ids.
            if(NotificationStrategyIds != null && NotificationStrategyIds.Any() && Conditions != null && Conditions.Any())
            {
                return new Error(ErrorCodes.TagRuleEngineInconsistentNotificationStrategyDefinition);
            }

            return null;
        }

        /// <summary>
        /// Creates a RuleRecord from Rule
        /// </summary>
        /// <param name="rule"> Rule to use in instantiating this RuleRecord</param>
        public RuleRecord(Rule rule)
        {
            // A new id is always generated, so the incoming rule's Id is ignored when a record is
            // built from it.
            Id = ObjectId.GenerateNewId().ToString();
            SearchPath = rule.SearchPath;
            TagDataType = rule.TagDataType;

            if(rule.Condition != null)
            {
                // Each condition is built with the rule's data type, which selects how its set
                // points are read and compared.
                Condition = new ConditionRecord(rule.Condition, rule.TagDataType);
            }

            if(rule.Conditions == null)
            {
                Conditions = new List<ConditionRecord>();
            }
            else
            {
                Conditions = rule.Conditions.Select(t => new ConditionRecord(t, rule.TagDataType)).ToList();
            }

            NotificationStrategyIds = rule.NotificationStrategyIds ?? new List<string>();
            Disabled = rule.Disabled;
            UpdatedAt = rule.UpdatedAt;
            DisplayName = rule.DisplayName ?? string.Empty;
            Description = rule.Description ?? string.Empty;
            AlarmInstanceDisplayNameTemplate = rule.AlarmInstanceDisplayNameTemplate ?? string.Empty;
            AlarmInstanceDescriptionTemplate = rule.AlarmInstanceDescriptionTemplate ?? string.Empty;
            Properties = rule.Properties ?? new Dictionary<string, string>();
            Keywords = rule.Keywords ?? new List<string>();
            // A record built from a Rule always starts at version 1.
            Version = 1;
            Workspace = rule.Workspace;
        }

        /// <summary>
        /// Evaluate the conditions of this rule in order of severity, from highest to lowest.
        /// </summary>
        /// <param name="value">The value to evaluate</param>
        /// <returns>
        /// The result tuple with the rule evaluation result and an error. If the condition was evaluated successfully, the error will be null.
        /// A disabled rule will always evaluate to none.
        /// </returns>
        public ResultTuple<RuleEvaluationResult> Evaluate(TimestampedValueWithAggregate value)
        {
            if (Disabled)
            {
                return new ResultTuple<RuleEvaluationResult>(RuleEvaluationResult.CreateNoneRuleEvaluationResult());
            }

            // Conditions is used as is when there is no single condition; a null list with no
            // Condition would throw in the loop below.
            var eachCondition = Conditions;

            if(Condition != null)
            {
                AddRuleNotificationStrategyIdsToCondition();

                if (Conditions == null || !Conditions.Any())
                {
                    eachCondition = new List<ConditionRecord>() { Condition };
                }
                else
                {
                    // A copy is made so adding the single condition never changes the stored
                    // Conditions list.
                    eachCondition = new List<ConditionRecord>(Conditions) { Condition };
                }
            }

            // variables for the rule evaluation return
            string condition = null;
            TypedValue conditionValue = null;
            // We use a hash set to deduplicate the notification strategies for when the rule has set conditions with the same severity level
            // Which we currently favor returning a combination of notification strategy ids.
            var notificationStrategies = new HashSet<string>();
            // -1 marks that no condition has set yet; it is overwritten on the first set
            // condition.
            int severityLevel = -1;

            // mark as in clear, then for each condition that exists, evaluate the condition for the value
            var inClear = true;
            // variable to mark that we found a condition that we want to set.
            var set = false;
            foreach (var conditionRecord in eachCondition.OrderByDescending(t => t.SeverityLevel))
            {
                // Conditions are evaluated from highest to lowest severity.
                // Once a set condition is found, only the conditions with the same severity level are still evaluated,
                // so that their notification strategies are combined.
                if (set && conditionRecord.SeverityLevel < severityLevel)
                {
                    // The sort is descending, so once a lower severity appears no later condition
                    // can share the set severity. For example, with levels 3, 3, 2 and the first 3
                    // set, the second 3 is still checked and the 2 is skipped.
                    break;
                }

                var comparisonResult = conditionRecord.Evaluate(value);

                // If a condition in the rule is evaluated to be true,
                // store the condition into the alarm reason details
                if (comparisonResult.Result == Alarm.AlarmTransitionType.Set)
                {
                    // Even if there is multiple set conditions, we are storing the first condition that was triggered, that is in the highest priority.
                    condition = condition ?? conditionRecord.ToString();

                    // Even if there is multiple set conditions, we are storing the first condition value that was triggered, that is in the highest priority.
                    conditionValue = conditionValue ?? conditionRecord.GetValue(value);

                    // Collect the notification strategies of every set condition at this severity level
                    if (conditionRecord.NotificationStrategyIds != null)
                    {
                        notificationStrategies.UnionWith(conditionRecord.NotificationStrategyIds);
                    }

                    severityLevel = conditionRecord.SeverityLevel;
                    inClear = false;
                    set = true;
                }

                // A condition that evaluates to neither set nor clear keeps the rule out of clear
                if (comparisonResult.Result == Alarm.AlarmTransitionType.None)
                {
                    // A single condition that neither sets nor clears makes the result None unless
                    // some condition sets.
                    inClear = false;
                }
            }

            // tagTriggered is InClear when in all the conditions evaluate the value to a "InClear" state
            if (inClear)
            {
                return new ResultTuple<RuleEvaluationResult>(RuleEvaluationResult.CreateClearRuleEvaluationResult());
            }

            // Return a new rule evaluation result that says the tag has been triggered with the condition object.
            if (set)
            {
                // The set result wins over any None results, and the notification ids are those of
                // every set condition at the highest set severity.
                return new ResultTuple<RuleEvaluationResult>(RuleEvaluationResult.CreateSetRuleEvaluationResult(condition, severityLevel, notificationStrategies.ToList(), conditionValue));
            }

            // Otherwise, there was no satisfied tag reason condition and no clear condition so we leave it as none.
            return new ResultTuple<RuleEvaluationResult>(RuleEvaluationResult.CreateNoneRuleEvaluationResult());
        }

        /// <summary>
        /// Add the notification strategy ids from the rule to the legacy single condition
        /// </summary>
        private void AddRuleNotificationStrategyIdsToCondition()
        {
            if (Condition != null && NotificationStrategyIds != null && NotificationStrategyIds.Any())
            {
                // The list is created on demand, and after the merge the ids are deduplicated so
                // repeated calls don't grow it.
                Condition.NotificationStrategyIds = Condition.NotificationStrategyIds ?? new List<string>();
                Condition.NotificationStrategyIds.AddRange(NotificationStrategyIds);
                Condition.NotificationStrategyIds = Condition.NotificationStrategyIds.Distinct().ToList();
            }
        }
    }
}
