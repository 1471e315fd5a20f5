/*
 * Checks a tag sample against one alarm condition and reports whether the alarm should be set or
 * cleared. Subclasses supply the tag and data types, the allowed comparators and the comparison
 * itself. The base class handles set point conversion, validation, the type check and a readable
 * description. Initialize turns the raw set point strings into typed values of the evaluator's
 * DataType and rewrites the strings from them. Validate checks the comparator, set point count and
 * severity, and puts range set points in ascending order. Evaluate reads the value through
 * GetValue, checks set point types and then hands off to EvaluateCore.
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
    internal abstract class ConditionEvaluator
    {
        public abstract TagDataType TagDataType { get; }
        /// <summary>
        /// The type every set point string is converted to in Initialize; Evaluate then requires
        /// each typed set point to match the evaluated value's type.
        /// </summary>
        public abstract SkylineMessageLibrary.TagMessageObjects.DataType DataType { get; }

        protected ConditionEvaluator(ConditionRecord conditionRecord)
        {
            Condition = conditionRecord;
        }

        protected ConditionRecord Condition { get; }

        protected abstract bool IsValid(Comparator comparator);
        protected abstract ResultTuple<AlarmTransitionType> EvaluateCore(TypedValue value);

        /// <summary>
        /// Defaults to the sample's value; an override can compare a different part of the sample,
        /// such as its timestamp.
        /// </summary>
        public virtual TypedValue GetValue(TimestampedValueWithAggregate timestampedValue)
        {
            return timestampedValue.Value;
        }

        /// <summary>
        /// False unless a subclass overrides it; among these evaluators only the date-time one
        /// does.
        /// </summary>
        public virtual bool UsesRelativeTime => false;

        public ResultTuple<AlarmTransitionType> Evaluate(TimestampedValueWithAggregate timestampedValue)
        {
            TypedValue value = GetValue(timestampedValue);
            // A single set point whose type differs from the value's returns an error result, and
            // EvaluateCore is never reached; with no typed set points the loop does nothing.
            foreach (var setPoint in Condition.TypedValueSetPoints)
            {
                if (setPoint.Type != value.Type)
                {
                    return new ResultTuple<AlarmTransitionType>(new Error(ErrorCodes.TagRuleEngineInvalidSetPointDataType));
                }
            }

            return EvaluateCore(value);
        }
        public override string ToString()
        {
            // For one-set-point conditions, first and last are the same string; the placeholder
            // text appears only when the list is empty or the formatting hook returns null.
            string first = ToStringCore(Condition.SetPoints.FirstOrDefault()) ?? "<first set point>";
            string second = ToStringCore(Condition.SetPoints.LastOrDefault()) ?? "<second set point>";

            switch (Condition.Comparator)
            {
                case Comparator.LessThan:
                    return $"Less than '{first}'";
                case Comparator.LessThanOrEqual:
                    return $"Less than or equal to '{first}'";
                case Comparator.GreaterThan:
                    return $"Greater than '{first}'";
                case Comparator.GreaterThanOrEqual:
                    return $"Greater than or equal to '{first}'";
                // After Validate, range set points are ascending, so InRange with "10" and "5"
                // reads "Between '5' and '10'".
                case Comparator.InRange:
                    return $"Between '{first}' and '{second}'";
                case Comparator.OutOfRange:
                    return $"Less than '{first}', or greater than '{second}'";
                case Comparator.Equal:
                    return $"Equal to '{first}'";
                case Comparator.NotEqual:
                    return $"Not equal to '{first}'";
                case Comparator.Contains:
                    return $"Contains '{first}'";
                case Comparator.NotContains:
                    return $"Does not contain '{first}'";
                default:
                    return "No condition";
            }
        }

        /// <summary>
        /// Hook for formatting a raw set point in ToString; returns it unchanged here.
        /// </summary>
        protected virtual string ToStringCore(string setPoint)
        {
            return setPoint;
        }

        public virtual void Initialize()
        {
            try
            {
                Condition.TypedValueSetPoints = Condition.SetPoints
                    .Select(t => new TypedValue { Type = DataType, Value = t }).ToList();

                foreach (var setpoint in Condition.TypedValueSetPoints)
                {
                    //This forcibly refreshes the object to ensure that the overridden getter/setter is called
                    setpoint.Object = setpoint.Object;
                }

                //Convert the typed setpoints back into raw setpoint strings for storage
                //In order to make sure that we do not store the attributes in the setpoints, we create a new list to insert the new objects into.
                Condition.SetPoints = new List<string>(Condition.SetPoints.Count);
                // The rebuilt strings follow the typed list one to one and in the same order, so
                // index i of both lists names the same set point.
                foreach (var typedValueSetPoint in Condition.TypedValueSetPoints)
                {
                    Condition.SetPoints.Add(typedValueSetPoint.Value);
                }
            }
            catch (InvalidOperationException e)
            {
                // An InvalidOperationException raised anywhere in the conversion is rethrown as
                // the invalid set point type error, with the original kept as the inner exception.
                throw new SkylineException(
                    "A setpoint could not be converted into the same data type as the rule.",
                    ErrorCodes.TagRuleEngineInvalidSetPointDataType, 
                    e);
            }
        }

        /// <summary>
        /// Returns null when every check passes, otherwise the error from the first check that
        /// fails. It can also change the condition by reordering range set points and filling in a
        /// default severity.
        /// </summary>
        public Error Validate()
        {
            if (Condition.Comparator == Comparator.None)
            {
                return new Error(ErrorCodes.TagRuleEngineMissingComparator);
            }

            if (!IsValid(Condition.Comparator))
            {
                return new Error(ErrorCodes.TagRuleEngineInvalidComparator, TagDataType.ToString());
            }

            // More than two set points are rejected before the comparator-specific count checks.
            if (Condition.SetPoints.Count > 2)
            {
                return new Error(ErrorCodes.TagRuleEngineInvalidNumberOfSetPoints);
            }

            if (Condition.Comparator == Comparator.OutOfRange || Condition.Comparator == Comparator.InRange)
            {
                if (Condition.SetPoints.Count != 2)
                {
                    return new Error(ErrorCodes.TagRuleEngineInvalidNumberOfSetPoints);
                }

                TypedValue firstSetpoint = Condition.GetSetPointAtIndex(0);
                TypedValue secondSetpoint = Condition.GetSetPointAtIndex(1);
                // Both lists are reversed together so they stay aligned; for example, OutOfRange
                // with 10 and 5 becomes 5 and 10.
                if (firstSetpoint > secondSetpoint)
                {
                    Condition.SetPoints.Reverse();
                    Condition.TypedValueSetPoints.Reverse();
                }
            }
            else
            {
                // Every non-range comparator needs exactly one set point.
                if (Condition.SetPoints.Count != 1)
                {
                    return new Error(ErrorCodes.TagRuleEngineInvalidNumberOfSetPoints);
                }
            }

            // Valid severities run from 0 to MaximumSeverityLevel inclusive; 0 passes this check
            // and is replaced just below.
            if (Condition.SeverityLevel < 0 || Condition.SeverityLevel > TagRuleEngineService.MaximumSeverityLevel)
            {
                return new Error(ErrorCodes.TagRuleEngineInvalidSeverityLevel);
            }

            if (Condition.SeverityLevel == 0) // No severity selected
            {
                Condition.SeverityLevel = 2; // Warning severity
            }

            return null;
        }
    }
}
