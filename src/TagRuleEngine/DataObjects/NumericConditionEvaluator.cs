/*
 * Evaluates numeric conditions generically over a value type T, turning a tag value, one or two
 * set points and a deadband into Set, Clear or None. Subclasses supply only value extraction,
 * addition, subtraction, Equal and LessThan, and the other orderings are derived from these. Set
 * fires when the comparator holds, Clear only once the value passes the threshold shifted by the
 * deadband, and None in between so the alarm state holds. Initialize must run before evaluation
 * because it parses the deadband string into TypedValueDeadband, defaulting it to zero and
 * rejecting negative or unconvertible values.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using NationalInstruments.Skyline.MessageBus;
using MessageBusError = NationalInstruments.Skyline.MessageBus.Error;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal abstract class NumericConditionEvaluator<T> : ConditionEvaluator where T : struct
    {
        private static readonly HashSet<Comparator> _validComparators = new HashSet<Comparator>
        {
            Comparator.LessThan,
            Comparator.LessThanOrEqual,
            Comparator.GreaterThan,
            Comparator.GreaterThanOrEqual,
            Comparator.InRange,
            Comparator.OutOfRange,
            Comparator.Equal,
            Comparator.NotEqual
        };

        protected NumericConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        /// <summary>
        /// Extracts the T held by a TypedValue; it is applied to the tag value, each set point and
        /// the deadband alike.
        /// </summary>
        protected abstract T GetValue(TypedValue value);
        /// <summary>
        /// Sum and Difference shift a set point by the deadband to build the clear thresholds for
        /// the ordering and range comparators.
        /// </summary>
        protected abstract T Sum(T setPoint, T deadband);
        protected abstract T Difference(T setPoint, T deadband);

        private bool NotEqual(T value, T setPoint)
        {
            return !Equal(value, setPoint);
        }

        protected abstract bool Equal(T value, T setPoint);

        protected abstract bool LessThan(T value, T setPoint);

        /// <summary>
        /// These helpers build each ordering from LessThan alone: less-or-equal negates the swapped
        /// call, greater-than swaps the arguments, and greater-or-equal negates the direct call.
        /// </summary>
        private bool LessThanOrEqual(T value, T setPoint)
        {
            return !LessThan(setPoint, value);
        }

        private bool GreaterThan(T value, T setPoint)
        {
            return LessThan(setPoint, value);
        }

        private bool GreaterThanOrEqual(T value, T setPoint)
        {
            return !LessThan(value, setPoint);
        }

        protected override ResultTuple<AlarmTransitionType> EvaluateCore(TypedValue typedValue)
        {
            var value = GetValue(typedValue);
            // Index 0 is the primary set point for every comparator; GetSetPointAtIndex returns
            // null past the end of the list.
            var setPoint = GetValue(Condition.GetSetPointAtIndex(0));
            var setPointEndTypedValue = Condition.GetSetPointAtIndex(1);
            // With a single set point, setPointEnd stays null; only the InRange and OutOfRange
            // cases read it.
            var setPointEnd = setPointEndTypedValue == null
                ? default(T?)
                : GetValue(setPointEndTypedValue);
            // TypedValueDeadband is filled in by InitializeDeadband, so evaluating before
            // Initialize has no deadband to read.
            var deadband = GetValue(Condition.TypedValueDeadband);
           
            switch (Condition.Comparator)
            {
                // Equality ignores the deadband, so Equal and NotEqual return only Set or Clear,
                // never None.
                case Comparator.Equal:
                    if (Equal(value, setPoint))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                case Comparator.NotEqual:
                    if (NotEqual(value, setPoint))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                case Comparator.GreaterThan:
                    if (GreaterThan(value, setPoint))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    // Clears only once the value drops to setPoint minus deadband; between there
                    // and the set point the state holds. For example, with set point 100 and
                    // deadband 5, 97 gives None and 95 gives Clear.
                    if (LessThanOrEqual(value, Difference(setPoint, deadband)))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.None);
                case Comparator.GreaterThanOrEqual:
                    if (GreaterThanOrEqual(value, setPoint))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    // The clear test is strict here: with set point 100 and deadband 5, 100 gives
                    // Set, 95 still gives None and 94 gives Clear.
                    if (LessThan(value, Difference(setPoint, deadband)))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.None);
                case Comparator.LessThan:
                    if (LessThan(value, setPoint))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    // Mirrors GreaterThan: with set point 10 and deadband 2, 11 gives None and 12
                    // gives Clear.
                    if (GreaterThanOrEqual(value, Sum(setPoint, deadband)))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.None);
                case Comparator.LessThanOrEqual:
                    if (LessThanOrEqual(value, setPoint))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    // Also strict: with set point 10 and deadband 2, 10 gives Set, 12 gives None
                    // and 13 gives Clear.
                    if (GreaterThan(value, Sum(setPoint, deadband)))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.None);
                case Comparator.InRange:
                    // Both bounds are inclusive. This case and OutOfRange need a second set point,
                    // since setPointEnd.Value throws when it is null.
                    if (GreaterThanOrEqual(value, setPoint) && LessThanOrEqual(value, setPointEnd.Value))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    // The clear band widens the range by the deadband on each side. For a range of
                    // 10 to 20 with deadband 1, 9.5 gives None and 8 gives Clear.
                    if (LessThan(value, Difference(setPoint, deadband)) || GreaterThan(value, Sum(setPointEnd.Value, deadband)))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.None);
                case Comparator.OutOfRange:
                    // The bounds count as inside the range, so for 10 to 20, the values 10 and 20
                    // do not set while 9 and 21 do.
                    if (LessThan(value, setPoint) || GreaterThan(value, setPointEnd.Value))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Set);
                    }
                    // Clears only inside the range narrowed by the deadband. For a range of 10 to
                    // 20 with deadband 2, 11 gives None and 15 gives Clear; a deadband over half
                    // the width means the value never clears.
                    if (GreaterThanOrEqual(value, Sum(setPoint, deadband)) && LessThanOrEqual(value, Difference(setPointEnd.Value, deadband)))
                    {
                        return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.Clear);
                    }
                    return new ResultTuple<AlarmTransitionType>(AlarmTransitionType.None);
                default:
                    // Reached for comparators outside the valid set; the error names the tag data
                    // type rather than the comparator.
                    return new ResultTuple<AlarmTransitionType>(new MessageBusError(ErrorCodes.TagRuleEngineInvalidComparator, Condition.TagDataType.ToString()));
            }
        }

        /// <summary>
        /// Base setup runs first, then the deadband is parsed, so a deadband failure surfaces as an
        /// exception from Initialize.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            InitializeDeadband();
        }
        
        private void InitializeDeadband()
        {
            try
            {
                // A missing deadband becomes "0", so without one a GreaterThan condition at 100
                // clears as soon as the value reaches 100.
                if (string.IsNullOrEmpty(Condition.Deadband))
                {
                    Condition.Deadband = "0";
                }

                // The text is wrapped with this evaluator's DataType so the conversion uses the
                // same numeric type as the tag and set points.
                Condition.TypedValueDeadband = new TypedValue { Type=DataType, Value = Condition.Deadband };
                // Need to convert it to the TypedValue so that it applies the proper rounding for the 
                // data type
                Condition.TypedValueDeadband.Object = Condition.TypedValueDeadband.Object;
                // Writes the normalized text back, so the stored Deadband string matches the value
                // evaluation actually uses.
                Condition.Deadband = Condition.TypedValueDeadband.Value;
                // A negative deadband would reverse the clear band, making Clear fire before the
                // trigger threshold is crossed.
                if (LessThan(GetValue(Condition.TypedValueDeadband), default(T)))
                {
                    throw new SkylineException("The deadband was negative. Negative deadbands are not valid.",
                        ErrorCodes.TagRuleEngineNegativeDeadband);
                }
            }
            catch (InvalidOperationException e)
            {
                // An InvalidOperationException from the conversion is rethrown as a
                // SkylineException with the invalid-deadband code, keeping the original as the
                // inner exception.
                throw new SkylineException("The deadband could not be converted into the same data type as the rule.",
                    ErrorCodes.TagRuleEngineInvalidDeadbandOffset, e);
            }
        }

        /// <summary>
        /// Accepts the eight ordering, range and equality comparators listed above and rejects
        /// every other one.
        /// </summary>
        protected override bool IsValid(Comparator comparator)
        {
            return _validComparators.Contains(comparator);
        }
    }
}
