/*
 * Contract for resolving a date-time condition's set point to an instant and formatting it as
 * readable text.
 */
using System;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal interface IDateTimeStrategy
    {
        bool UsesRelativeTime { get; }

        bool TryGetSetPoint(ConditionRecord condition, out DateTime setPoint);

        string Format(string setPoint);
    }
}
