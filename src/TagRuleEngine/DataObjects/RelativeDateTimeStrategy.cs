/*
 * Treats the first set point of a condition as a TimeSpan offset from the present UTC time. It
 * resolves that offset to an absolute DateTime on each call and describes it as text relative to
 * the current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.Skyline.TagRuleEngine.DataObjects
{
    internal class RelativeDateTimeStrategy : IDateTimeStrategy
    {
        public static bool IsRelativeValue(string value)
        {
            return TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out _);
        }

        public bool UsesRelativeTime => true;

        public bool TryGetSetPoint(ConditionRecord condition, out DateTime setPoint)
        {
            if (!TimeSpan.TryParse(condition.SetPoints[0], CultureInfo.InvariantCulture, out var timeSpan))
            {
                setPoint = default;
                return false;
            }

            // The set point is recomputed from DateTime.UtcNow on every call, so the same
            // condition yields a moving set point.
            setPoint = DateTime.UtcNow + timeSpan;
            return true;
        }

        public string Format(string setPoint)
        {
            // A failed parse leaves timeSpan at zero, so unparseable text formats as "current
            // time".
            TimeSpan.TryParse(setPoint, CultureInfo.InvariantCulture, out var timeSpan);
            if (timeSpan == TimeSpan.Zero)
            {
                return "current time";
            }

            // Parts are taken from the absolute span and zero parts are skipped; for example
            // "-1.02:00:00" formats as "current time - 1 day(s), 2 hour(s)".
            var duration = timeSpan.Duration();
            var sign = timeSpan > TimeSpan.Zero;
            var times = new List<(int, string)>
            {
                (duration.Days, "day"),
                (duration.Hours, "hour"),
                (duration.Minutes, "minute"),
                (duration.Seconds, "second")
            };
            var formattedParts = string.Join(", ", times.Where(x => x.Item1 != 0).Select(x => $"{x.Item1} {x.Item2}(s)"));
            return $"current time {(sign ? "+" : "-")} {formattedParts}";
        }
    }
}
