/*
 * Evaluates string tag values against the condition's first set point for the ConditionEvaluator
 * base. Equality and containment tests ignore case. A match yields Set or Clear depending on
 * whether the comparator is positive or negated, and an unsupported comparator yields an error
 * result.
 */
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using System;
using System.Collections.Generic;
using Alarm = NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using TagRuleEngineMessages = NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class StringConditionEvaluator : ConditionEvaluator
    {
        /// <summary>
        /// Only these four comparators apply to strings; IsValid rejects the ordering and range
        /// comparators.
        /// </summary>
        private static readonly HashSet<TagRuleEngineMessages.Comparator> _validComparators = new HashSet<TagRuleEngineMessages.Comparator>
        {
            TagRuleEngineMessages.Comparator.Equal,
            TagRuleEngineMessages.Comparator.NotEqual,
            TagRuleEngineMessages.Comparator.Contains,
            TagRuleEngineMessages.Comparator.NotContains
        };

        public StringConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        public override TagRuleEngineMessages.TagDataType TagDataType => TagRuleEngineMessages.TagDataType.String;

        public override DataType DataType => DataType.String;

        protected override ResultTuple<Alarm.AlarmTransitionType> EvaluateCore(TypedValue value)
        {
            // Only index 0 is read, since a string condition uses a single set point.
            var setPoint = this.Condition.GetSetPointAtIndex(0).String;

            switch (this.Condition.Comparator)
            {
                // The ordinal, case-insensitive match means "Alarm" equals "ALARM", so Equal sets
                // and NotEqual clears.
                case TagRuleEngineMessages.Comparator.Equal:
                    return string.Equals(value.String, setPoint, StringComparison.OrdinalIgnoreCase) ? new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Set) : new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Clear);
                case TagRuleEngineMessages.Comparator.NotEqual:
                    return string.Equals(value.String, setPoint, StringComparison.OrdinalIgnoreCase) ? new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Clear) : new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Set);
                // Both sides are upper-cased with the invariant culture before the substring
                // search; for example, value "Overheat" with set point "HEAT" sets Contains and
                // clears NotContains.
                case TagRuleEngineMessages.Comparator.Contains:
                    return value.String.ToUpperInvariant().Contains(setPoint.ToUpperInvariant()) ? new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Set) : new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Clear);
                case TagRuleEngineMessages.Comparator.NotContains:
                    return value.String.ToUpperInvariant().Contains(setPoint.ToUpperInvariant()) ? new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Clear) : new ResultTuple<Alarm.AlarmTransitionType>(Alarm.AlarmTransitionType.Set);
                // The error carries the condition's tag data type, not the comparator that failed.
                default:
                    return new ResultTuple<Alarm.AlarmTransitionType>(new Error(ErrorCodes.TagRuleEngineInvalidComparator, this.Condition.TagDataType.ToString()));
            }
        }

        /// <summary>
        /// This is a membership test against the static set of string comparators above.
        /// </summary>
        protected override bool IsValid(TagRuleEngineMessages.Comparator comparator)
        {
            return _validComparators.Contains(comparator);
        }
    }
}
