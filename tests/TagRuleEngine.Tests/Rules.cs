/*
 * Builds message-bus rules and conditions for the validation tests, with defaults that make a
 * Double rule with one GreaterThan condition valid. ValidationError reduces both errors thrown
 * while building a RuleRecord and errors returned by Validate to the error code name.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    /// <summary>Builds message-bus rules and conditions for the tests.</summary>
    internal static class Rules
    {
        public static Condition Condition(Comparator comparator, params string[] setPoints)
        {
            // The defaults of deadband "0" and severity 2 keep a condition valid unless a test
            // overrides one of them.
            return new Condition { Comparator = comparator, SetPoints = setPoints.ToList(), Deadband = "0", SeverityLevel = 2 };
        }

        /// <summary>
        /// Changes the given condition in place and returns it for chaining. A null deadband or
        /// severity keeps the current value, while the notification strategy ids are always
        /// replaced, by an empty list when none are passed.
        /// </summary>
        public static Condition With(this Condition condition, string deadband = null, int? severity = null, params string[] notificationStrategyIds)
        {
            condition.Deadband = deadband ?? condition.Deadband;
            condition.SeverityLevel = severity ?? condition.SeverityLevel;
            condition.NotificationStrategyIds = notificationStrategyIds.ToList();
            return condition;
        }

        public static Rule Rule(TagDataType type, params Condition[] conditions)
        {
            // The search path is fixed and non-empty, so only tests that clear it get
            // MissingSearchPath.
            return new Rule { SearchPath = "minion-1.temperature", TagDataType = type, Conditions = conditions.ToList() };
        }

        /// <summary>The name of the error that building and validating the rule gives, or null.</summary>
        public static string ValidationError(Rule rule)
        {
            // Some errors surface as a SkylineException from the RuleRecord constructor and others
            // as the result of Validate. Both give the same code name, so tests need not know
            // which stage rejects a rule.
            try
            {
                return new RuleRecord(rule).Validate()?.Code.Name;
            }
            catch (SkylineException ex)
            {
                return ex.Error.Code.Name;
            }
        }
    }
}
