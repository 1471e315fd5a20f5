/*
 * Supplies ulong reading, deadband arithmetic and the equality and less-than tests to the
 * NumericConditionEvaluator base for UInt64 tags.
 */
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class UInt64ConditionEvaluator : NumericConditionEvaluator<ulong>
    {
        public UInt64ConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        public override TagDataType TagDataType => TagDataType.UInt64;

        public override DataType DataType => DataType.Uint64;
        protected override ulong GetValue(TypedValue value)
        {
            return value.UInt64;
        }

        protected override ulong Sum(ulong setPoint, ulong deadband)
        {
            return setPoint + deadband;
        }

        /// <summary>
        /// For example, a set point of 10 with a deadband of 4 gives 6, while a set point of 3 with
        /// a deadband of 5 gives 0.
        /// </summary>
        protected override ulong Difference(ulong setPoint, ulong deadband)
        {
            // A deadband larger than the set point stops at zero, the lowest unsigned value,
            // rather than wrapping to a very large value.
            return setPoint > deadband ? setPoint - deadband : ulong.MinValue;
        }

        protected override bool Equal(ulong value, ulong setPoint)
        {
            return value == setPoint;
        }

        protected override bool LessThan(ulong value, ulong setPoint)
        {
            return value < setPoint;
        }
    }
}
