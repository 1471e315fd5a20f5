/*
 * Supplies the integer arithmetic and comparisons that the generic numeric evaluator uses for Int
 * tags. Both equality and less-than are exact.
 */
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class IntConditionEvaluator : NumericConditionEvaluator<int>
    {
        public IntConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        public override TagDataType TagDataType => TagDataType.Int;

        public override DataType DataType => DataType.Int;

        protected override int GetValue(TypedValue value)
        {
            return value.Int;
        }

        protected override int Sum(int setPoint, int deadband)
        {
            return setPoint + deadband;
        }

        protected override int Difference(int setPoint, int deadband)
        {
            return setPoint - deadband;
        }

        protected override bool Equal(int value, int setPoint)
        {
            // Exact equality, unlike the relative tolerance used for doubles.
            return value == setPoint;
        }

        protected override bool LessThan(int value, int setPoint)
        {
            return value < setPoint;
        }
    }
}
