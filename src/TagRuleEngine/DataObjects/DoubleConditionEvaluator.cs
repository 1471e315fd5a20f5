/*
 * Supplies the double-precision arithmetic and comparisons that the generic numeric evaluator uses
 * for Double tags. Equality is approximate, with a tolerance relative to the set point, while
 * less-than is strict.
 */
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using System;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class DoubleConditionEvaluator : NumericConditionEvaluator<double>
    {
        public DoubleConditionEvaluator(ConditionRecord conditionRecord) : base(conditionRecord)
        {
        }

        public override TagDataType TagDataType => TagDataType.Double;

        public override DataType DataType => DataType.Double;

        protected override double GetValue(TypedValue value)
        {
            return value.Double;
        }

        protected override double Sum(double setPoint, double deadband)
        {
            return setPoint + deadband;
        }

        protected override double Difference(double setPoint, double deadband)
        {
            return setPoint - deadband;
        }

        protected override bool Equal(double value, double setPoint)
        {
            // Example: for set point 1000 the tolerance is 0.01, so 1000.005 is equal and 1000.02
            // is not. A set point of 0 gives zero tolerance, so only an exact 0 matches.
            var relativeTolerance = Math.Abs(setPoint * 0.00001); //We use a relative tolerance of 0.001%
            return (Math.Abs(setPoint - value) <= relativeTolerance);
        }

        protected override bool LessThan(double value, double setPoint)
        {
            // Strict and tolerance-free, so a value slightly below the set point can count as both
            // less than and equal to it.
            return value < setPoint;
        }
    }
}
