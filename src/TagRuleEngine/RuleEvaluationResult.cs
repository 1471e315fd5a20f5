using System.Collections.Generic;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;

namespace NationalInstruments.Skyline.TagRuleEngine
{
    /// <summary>
    /// Data structure returned by rule evaluation. 
    /// </summary>
    public class RuleEvaluationResult
    {
        /// <summary>
        /// The type of transition - Set, Clear, or None.
        /// </summary>
        public AlarmTransitionType TransitionType { get; }

        /// <summary>
        /// The condition for the associated rule-tag combination.
        /// </summary>
        public string Condition { get; }

        /// <summary>
        /// The severity level for the associated rule-tag combination.
        /// </summary>
        public int SeverityLevel { get; }

        /// <summary>
        /// A list of notification strategies to be applied to the associated rule-tag combination. 
        /// </summary>
        public List<string> NotificationStrategyIds { get; }

        /// <summary>
        /// Tag value at the time of evaluation.
        /// </summary>
        public TypedValue TransitionValue { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="RuleEvaluationResult"/>.
        /// Do not construct directly, use factory methods (e.g. CreateSetRuleEvaluationResult).
        /// </summary>
        private RuleEvaluationResult(AlarmTransitionType transitionType,
                                    string condition,
                                    int severityLevel,
                                    List<string> notificationStrategyIds,
                                    TypedValue transitionValue)
        {
            // The constructor is private so that only the three factories below can pick the
            // transition type and its payload.
            TransitionType = transitionType;
            Condition = condition;
            SeverityLevel = severityLevel;
            NotificationStrategyIds = notificationStrategyIds;
            TransitionValue = transitionValue;
        }

        /// <summary>
        /// Creates a Set RuleEvaluationResult. 
        /// </summary>
        public static RuleEvaluationResult CreateSetRuleEvaluationResult(
                                    string condition,
                                    int severityLevel,
                                    List<string> notificationStrategyIds,
                                    TypedValue transitionValue)
        {
            // The notification list is stored as given and exposed through the property, so later
            // changes made by the caller to that list show through this result.
            return new RuleEvaluationResult(AlarmTransitionType.Set, condition, severityLevel, notificationStrategyIds, transitionValue);
        }

        /// <summary>
        /// Creates a Clear RuleEvaluationResult.
        /// </summary>
        public static RuleEvaluationResult CreateClearRuleEvaluationResult()
        {
            // A Clear result carries no payload: Condition, NotificationStrategyIds and
            // TransitionValue are null and SeverityLevel is -1, so consumers must check
            // TransitionType before reading them.
            return new RuleEvaluationResult(AlarmTransitionType.Clear, null, -1, null, null);
        }

        /// <summary>
        /// Creates a None RuleEvaluationResult.
        /// </summary>
        public static RuleEvaluationResult CreateNoneRuleEvaluationResult()
        {
            // A None result uses the same null and -1 placeholders as Clear and differs from it
            // only in TransitionType.
            return new RuleEvaluationResult(AlarmTransitionType.None, null, -1, null, null);
        }
    }
}
