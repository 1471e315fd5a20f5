/*
 * Supplies a fixed set point for date-time conditions: the first typed set point's DateTime is
 * returned as is, relative time is off, and Format passes text through unchanged.
 */
using System;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class AbsoluteDateTimeStrategy : IDateTimeStrategy
    {
        public bool UsesRelativeTime => false;

        public bool TryGetSetPoint(ConditionRecord condition, out DateTime setPoint)
        {
            setPoint = condition.GetSetPointAtIndex(0).DateTime;
            return true;
        }

        public string Format(string setPoint)
        {
            return setPoint;
        }
    }
}
