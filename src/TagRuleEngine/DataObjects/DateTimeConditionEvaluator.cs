/*
 * Evaluates date and time conditions, either on a tag's own date-time value or, for TagTime, on
 * the sample's timestamp. Only the less-than-or-equal and greater-than-or-equal comparators are
 * accepted. Set point handling goes to a strategy chosen in Initialize. A relative set point
 * switches to the relative strategy and skips the base typed conversion; anything else uses the
 * absolute strategy and the base conversion. At evaluation time the strategy supplies the set
 * point as a DateTime, and ToString also formats set points through the strategy.
 */
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class DateTimeConditionEvaluator : ConditionEvaluator
    {
        /// <summary>
        /// Set to absolute in the constructor, so UsesRelativeTime and formatting already work
        /// before Initialize replaces it.
        /// </summary>
        private IDateTimeStrategy _evaluationStrategy;

        private static readonly HashSet<Comparator> _validComparators = new HashSet<Comparator>
        {
            Comparator.LessThanOrEqual,
            Comparator.GreaterThanOrEqual
        };

        public DateTimeConditionEvaluator(ConditionRecord conditionRecord, TagDataType tagDataType)
            : base(conditionRecord)
        {
            // Only DateTime and TagTime tags are accepted; any other type fails at construction
            // with ArgumentException.
            if (tagDataType != TagDataType.DateTime && tagDataType != TagDataType.TagTime)
            {
                throw new ArgumentException("Invalid data type", nameof(tagDataType));
            }

            TagDataType = tagDataType;
            _evaluationStrategy = new AbsoluteDateTimeStrategy();
        }

        public override TagDataType TagDataType { get; }

        /// <summary>
        /// Both tag types share the DateTime data type, so absolute set points are always converted
        /// to date-time values.
        /// </summary>
        public override DataType DataType => DataType.DateTime;

        public override bool UsesRelativeTime => _evaluationStrategy.UsesRelativeTime;

        public override void Initialize()
        {
            // Validate's count check has not run yet, so an empty list is read as absolute and
            // left for Validate to reject. A relative set point leaves the typed list empty, so the
            // type check in Evaluate passes and the strategy supplies the set point.
            if (RelativeDateTimeStrategy.IsRelativeValue(Condition.SetPoints.FirstOrDefault()))
            {
                _evaluationStrategy = new RelativeDateTimeStrategy();
                Condition.TypedValueSetPoints = new List<TypedValue>();
            }
            else
            {
                _evaluationStrategy = new AbsoluteDateTimeStrategy();
                base.Initialize();
            }
        }

        protected override string ToStringCore(string setPoint)
        {
            return _evaluationStrategy.Format(setPoint);
        }

        protected override ResultTuple<AlarmTransitionType> EvaluateCore(TypedValue value)
        {
            DateTime setpoint;
            // If the strategy cannot produce a set point, the result is the invalid set point type
            // error rather than a transition.
            if (!_evaluationStrategy.TryGetSetPoint(Condition, out setpoint))
            {
                return new ResultTuple<AlarmTransitionType>(new Error(ErrorCodes.TagRuleEngineInvalidSetPointDataType));
            }
            switch (Condition.Comparator)
            {
                case Comparator.LessThanOrEqual:
                    // Inclusive: a value exactly equal to the set point sets the alarm, and only a
                    // later value clears it.
                    return value.DateTime <= setpoint
                        ? new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set)
                        : new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                case Comparator.GreaterThanOrEqual:
                    return value.DateTime >= setpoint
                        ? new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set)
                        : new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                default:
                    // Any other comparator gives the invalid comparator error that Validate
                    // reports for it through IsValid.
                    return new ResultTuple<AlarmTransitionType>(new Error(ErrorCodes.TagRuleEngineInvalidComparator, Condition.TagDataType.ToString()));
            }
        }

        public override TypedValue GetValue(TimestampedValueWithAggregate timestampedValue)
        {
            // For TagTime the sample's timestamp is compared instead of its value.
            if (TagDataType == TagDataType.TagTime)
            {
                return new TypedValue { Object = timestampedValue.Timestamp };
            }

            return base.GetValue(timestampedValue);
        }

        protected override bool IsValid(Comparator comparator)
        {
            return _validComparators.Contains(comparator);
        }
    }
}
