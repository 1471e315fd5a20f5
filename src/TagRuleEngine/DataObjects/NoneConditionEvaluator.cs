/*
 * Handles conditions on tags that have no data type, and it can never pass validation or produce a
 * transition. Its set of allowed comparators is empty. Validate therefore rejects None with the
 * missing comparator error and any other comparator with the invalid comparator error. Evaluation
 * always returns the unsupported tag data type error.
 */
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.Errors;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class NoneConditionEvaluator : ConditionEvaluator
    {
        /// <summary>
        /// Empty, so IsValid returns false for every comparator.
        /// </summary>
        private static readonly HashSet<Comparator> _validComparators = new HashSet<Comparator>();

        public NoneConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        public override TagDataType TagDataType => TagDataType.None;

        public override DataType DataType => DataType.None;

        protected override ResultTuple<AlarmTransitionType> EvaluateCore(TypedValue value)
        {
            // Never yields Set or Clear; the error carries the data type name "None".
            return new ResultTuple<AlarmTransitionType>(
                new Error(
                    ErrorCodes.TagRuleEngineUnsupportedTagDataType,
                    DataType.ToString()));
        }

        protected override bool IsValid(Comparator comparator)
        {
            return _validComparators.Contains(comparator);
        }
    }
}
