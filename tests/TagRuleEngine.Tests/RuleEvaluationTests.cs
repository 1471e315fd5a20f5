/*
 * Evaluates RuleRecord instances directly, with no service, by feeding them typed values with
 * timestamps and reading the transition, severity, condition text and notification strategy ids
 * that result. Rules are built with the statically imported Rule and Condition helpers. A
 * RuleRecord keeps its alarm state between Evaluate calls, so within a test each result depends on
 * the calls before it. For example, a Clear is expected only after an earlier Set.
 */
using System;
using System.Globalization;
using System.Linq;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using Xunit;
using static NationalInstruments.Skyline.TagRuleEngine.Tests.Rules;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    public class RuleEvaluationTests
    {
        private static ResultTuple<RuleEvaluationResult> Evaluate(RuleRecord rule, DataType type, string value, DateTime? timestamp = null)
        {
            // The timestamp defaults to the current UTC time. Only the tag time rules below depend
            // on it directly.
            return rule.Evaluate(new TimestampedValueWithAggregate
            {
                Value = new TypedValue { Type = type, Value = value },
                Timestamp = timestamp ?? DateTime.UtcNow
            });
        }

        private static AlarmTransitionType Transition(RuleRecord rule, DataType type, string value, DateTime? timestamp = null)
        {
            return Evaluate(rule, type, value, timestamp).Result.TransitionType;
        }

        private static string Iso(DateTime time) => time.ToString("o", CultureInfo.InvariantCulture);

        [Fact]
        public void Doubles_trigger_above_the_set_point_and_clear_only_past_the_deadband()
        {
            // With set point 50 and deadband 5, a value above 50 sets the alarm and a value of 45
            // or below clears it. For example, 60 sets it, 47 is still inside the band and gives
            // None, and 45 clears it.
            var rule = new RuleRecord(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "50").With(deadband: "5", severity: 3)));
            var set = Evaluate(rule, DataType.Double, "60").Result;
            Assert.Equal(AlarmTransitionType.Set, set.TransitionType);
            Assert.Equal(3, set.SeverityLevel);
            Assert.Equal("Greater than '50'", set.Condition);
            Assert.Equal("60", set.TransitionValue.Value);
            Assert.Equal(AlarmTransitionType.None, Transition(rule, DataType.Double, "47"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(rule, DataType.Double, "45"));
        }

        [Fact]
        public void Integers_and_unsigned_integers_use_ranges_with_their_deadbands()
        {
            // Out of range 10 to 20 with deadband 2: 25 sets the alarm. 11 is back in range but
            // within 2 of the bound 10, so it gives None, and 15 clears.
            var outOfRange = new RuleRecord(Rule(TagDataType.Int, Condition(Comparator.OutOfRange, "10", "20").With(deadband: "2")));
            Assert.Equal(AlarmTransitionType.Set, Transition(outOfRange, DataType.Int, "25"));
            Assert.Equal(AlarmTransitionType.None, Transition(outOfRange, DataType.Int, "11"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(outOfRange, DataType.Int, "15"));

            // In range 10 to 20 includes its bounds, so 20 sets the alarm. 21 is within the
            // deadband of 1 and gives None, and 22 clears.
            var inRange = new RuleRecord(Rule(TagDataType.UInt64, Condition(Comparator.InRange, "10", "20").With(deadband: "1")));
            Assert.Equal(AlarmTransitionType.Set, Transition(inRange, DataType.Uint64, "20"));
            Assert.Equal(AlarmTransitionType.None, Transition(inRange, DataType.Uint64, "21"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(inRange, DataType.Uint64, "22"));

            // Set point 5 minus deadband 10 would fall below zero for an unsigned type. A value of
            // 3 must still give None.
            var deadbandAboveSetPoint = new RuleRecord(Rule(TagDataType.UInt64, Condition(Comparator.GreaterThan, "5").With(deadband: "10")));
            Assert.Equal(AlarmTransitionType.None, Transition(deadbandAboveSetPoint, DataType.Uint64, "3"));

            // An Equal alarm clears at 6 even though 6 is within the deadband of 3 around 5.
            var equal = new RuleRecord(Rule(TagDataType.Int, Condition(Comparator.Equal, "5").With(deadband: "3")));
            Assert.Equal(AlarmTransitionType.Set, Transition(equal, DataType.Int, "5"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(equal, DataType.Int, "6"));
        }

        [Fact]
        public void Booleans_and_strings_compare_without_deadband_and_strings_ignore_case()
        {
            // Boolean values match regardless of case, so True equals the set point true and
            // clears the NotEqual alarm.
            var flag = new RuleRecord(Rule(TagDataType.Boolean, Condition(Comparator.NotEqual, "true")));
            Assert.Equal(AlarmTransitionType.Set, Transition(flag, DataType.Bool, "false"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(flag, DataType.Bool, "True"));

            // Contains matches regardless of case, so err is found in DISK ERROR.
            var text = new RuleRecord(Rule(TagDataType.String, Condition(Comparator.Contains, "err")));
            Assert.Equal(AlarmTransitionType.Set, Transition(text, DataType.String, "DISK ERROR"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(text, DataType.String, "ok"));
        }

        [Fact]
        public void Date_times_compare_with_fixed_or_relative_set_points_and_tag_time_uses_the_timestamp()
        {
            var fixedPoint = new RuleRecord(Rule(TagDataType.DateTime, Condition(Comparator.GreaterThanOrEqual, "2026-01-01T00:00:00Z")));
            Assert.Equal(AlarmTransitionType.Set, Transition(fixedPoint, DataType.DateTime, "2026-06-01T00:00:00Z"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(fixedPoint, DataType.DateTime, "2025-06-01T00:00:00Z"));

            // The set point -01:00:00 is taken as an offset from the current time, so
            // LessThanOrEqual means at least an hour old. A value 2 hours old sets the alarm and
            // the current time clears it.
            var olderThanAnHour = new RuleRecord(Rule(TagDataType.DateTime, Condition(Comparator.LessThanOrEqual, "-01:00:00")));
            Assert.True(olderThanAnHour.Conditions[0].UsesRelativeTime);
            Assert.Equal("Less than or equal to 'current time - 1 hour(s)'", olderThanAnHour.Conditions[0].ToString());
            Assert.Equal(AlarmTransitionType.Set, Transition(olderThanAnHour, DataType.DateTime, Iso(DateTime.UtcNow.AddHours(-2))));
            Assert.Equal(AlarmTransitionType.Clear, Transition(olderThanAnHour, DataType.DateTime, Iso(DateTime.UtcNow)));

            // For TagTime the sample's timestamp is compared and the value is ignored. A day-old
            // timestamp sets the alarm and a current one clears it.
            var stale = new RuleRecord(Rule(TagDataType.TagTime, Condition(Comparator.LessThanOrEqual, "-00:10:00")));
            Assert.Equal(AlarmTransitionType.Set, Transition(stale, DataType.String, "anything", DateTime.UtcNow.AddDays(-1)));
            Assert.Equal(AlarmTransitionType.Clear, Transition(stale, DataType.String, "anything", DateTime.UtcNow));
        }

        [Fact]
        public void The_highest_met_severity_wins_with_the_notification_strategies_of_its_conditions()
        {
            // At 95 all three conditions are met. Severity 4 is reached by the 90 and 80
            // conditions, and their strategies, page and mail, are combined while warn is dropped.
            // The reported condition text is that of the 90 condition.
            var rule = new RuleRecord(Rule(TagDataType.Double,
                Condition(Comparator.GreaterThan, "50").With(deadband: "5", severity: 2, "warn"),
                Condition(Comparator.GreaterThan, "90").With(deadband: "5", severity: 4, "page"),
                Condition(Comparator.GreaterThan, "80").With(deadband: "5", severity: 4, "mail")));

            var critical = Evaluate(rule, DataType.Double, "95").Result;
            Assert.Equal(4, critical.SeverityLevel);
            Assert.Equal("Greater than '90'", critical.Condition);
            Assert.Equal(new[] { "mail", "page" }, critical.NotificationStrategyIds.ToArray().OrderBy(x => x));

            var warning = Evaluate(rule, DataType.Double, "60").Result;
            Assert.Equal(2, warning.SeverityLevel);
            Assert.Equal(new[] { "warn" }, warning.NotificationStrategyIds);

            // Each condition has deadband 5, so 48 stays above 45 and keeps the alarm. At 10 every
            // condition is past its band and the alarm clears.
            Assert.Equal(AlarmTransitionType.None, Transition(rule, DataType.Double, "48"));
            Assert.Equal(AlarmTransitionType.Clear, Transition(rule, DataType.Double, "10"));
        }

        [Fact]
        public void Disabled_rules_and_values_of_another_type_change_nothing()
        {
            var rule = new RuleRecord(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "50")));
            // A double rule ignores an Int value, and once the rule is disabled it ignores a
            // matching double value too.
            Assert.Equal(AlarmTransitionType.None, Transition(rule, DataType.Int, "60"));

            rule.Disabled = true;
            Assert.Equal(AlarmTransitionType.None, Transition(rule, DataType.Double, "60"));
        }
    }
}
