/*
 * Evaluates boolean tag conditions by comparing the value's Boolean with the first set point. Only
 * Equal and NotEqual are accepted, and any other comparator reaching evaluation yields an
 * invalid-comparator error instead of a transition.
 */
using System.Collections.Generic;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using MessageBusError = NationalInstruments.Skyline.MessageBus.Error;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class BooleanConditionEvaluator : ConditionEvaluator
    {
        /// <summary>
        /// IsValid consults this set, so ordering and range comparators are rejected for boolean
        /// tags.
        /// </summary>
        private static readonly HashSet<Comparator> _validComparators = new HashSet<Comparator>
        {
            Comparator.Equal,
            Comparator.NotEqual
        };

        public BooleanConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        public override TagDataType TagDataType => TagDataType.Boolean;
        public override DataType DataType => DataType.Bool;
        
        /// <summary>
        /// Returns only Set or Clear, never None, so a boolean alarm flips on every change of
        /// the value against the set point.
        /// </summary>
        protected override ResultTuple<AlarmTransitionType> EvaluateCore(TypedValue value)
        {
            // Only index 0 is read, so any further set points have no effect on a boolean
            // condition.
            var setPoint = Condition.GetSetPointAtIndex(0).Boolean;
            
            switch (Condition.Comparator)
            {
                case Comparator.Equal:
                    // Under Equal, a set point of true sets on true and clears on false; NotEqual
                    // inverts that, and no deadband is consulted.
                    if (value.Boolean != setPoint)
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                case Comparator.NotEqual:
                    if (value.Boolean == setPoint)
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                default:
                    // The error carries the condition's tag data type name rather than the
                    // comparator, telling the caller which type rejected it.
                    return new ResultTuple<AlarmTransitionType>(new MessageBusError(ErrorCodes.TagRuleEngineInvalidComparator, Condition.TagDataType.ToString()));
            }
        }

        protected override bool IsValid(Comparator comparator)
        {
            return _validComparators.Contains(comparator);
        }
    }
}
