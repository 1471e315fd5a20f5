/*
 * Checks which error code a message-bus rule gets when it is turned into a RuleRecord and
 * validated. The checks cover missing parts, set points or deadbands that do not convert to the
 * tag data type, and comparators not allowed for a type. They also cover set point counts,
 * severity ranges, and rules that define conditions or notification strategies in two places.
 * ValidationError from Rules gives null for a valid rule, so each failing case starts from a valid
 * Double rule and changes one thing. Two cases build a RuleRecord directly and check how the
 * constructor rewrites set points, deadbands and severities.
 */
using System.Collections.Generic;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagRuleEngineMessages;
using NationalInstruments.Skyline.TagRuleEngine.DataObjects;
using Xunit;
using static NationalInstruments.Skyline.TagRuleEngine.Tests.Rules;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    public class RuleValidationTests
    {
        [Fact]
        public void A_rule_needs_a_search_path_a_tag_data_type_and_a_condition()
        {
            var valid = Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5"));
            Assert.Null(ValidationError(valid));

            // The same rule that just passed is changed only in its search path, so the error must
            // come from the empty path alone.
            valid.SearchPath = "";
            Assert.Equal("MissingSearchPath", ValidationError(valid));
            Assert.Equal("MissingTagDataType", ValidationError(Rule(TagDataType.None, Condition(Comparator.GreaterThan, "5"))));
            Assert.Equal("MissingCondition", ValidationError(Rule(TagDataType.Double)));
        }

        [Fact]
        public void Set_points_and_deadbands_must_convert_to_the_tag_data_type()
        {
            Assert.Equal("InvalidSetpointDataType", ValidationError(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "hot"))));
            // For a Boolean tag the set point "1" is rejected, so a numeric spelling is not
            // accepted in place of a Boolean one.
            Assert.Equal("InvalidSetpointDataType", ValidationError(Rule(TagDataType.Boolean, Condition(Comparator.Equal, "1"))));
            Assert.Equal("InvalidSetpointDataType", ValidationError(Rule(TagDataType.DateTime, Condition(Comparator.GreaterThanOrEqual, "yesterday"))));
            Assert.Equal("InvalidDeadbandOffset", ValidationError(Rule(TagDataType.Int, Condition(Comparator.GreaterThan, "5").With(deadband: "a lot"))));
            Assert.Equal("NegativeDeadband", ValidationError(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5").With(deadband: "-1"))));

            // The constructor alone gives no error here and rewrites the values: set point "5.50"
            // is stored as "5.5", and the empty deadband is stored as "0".
            var record = new RuleRecord(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5.50").With(deadband: "")));
            Assert.Equal(new List<string> { "5.5" }, record.Conditions[0].SetPoints);
            Assert.Equal("0", record.Conditions[0].Deadband);
        }

        [Fact]
        public void A_comparator_must_be_given_and_allowed_for_the_tag_data_type()
        {
            Assert.Equal("MissingComparator", ValidationError(Rule(TagDataType.Double, Condition(Comparator.None, "5"))));
            Assert.Equal("InvalidComparator", ValidationError(Rule(TagDataType.String, Condition(Comparator.GreaterThan, "5"))));
            Assert.Equal("InvalidComparator", ValidationError(Rule(TagDataType.Boolean, Condition(Comparator.LessThan, "true"))));
            Assert.Equal("InvalidComparator", ValidationError(Rule(TagDataType.DateTime, Condition(Comparator.Equal, "2026-01-01T00:00:00Z"))));
            Assert.Equal("InvalidComparator", ValidationError(Rule(TagDataType.UInt64, Condition(Comparator.Contains, "5"))));
        }

        [Fact]
        public void Range_conditions_take_two_set_points_in_order_and_severities_are_one_to_four()
        {
            Assert.Equal("InvalidNumberOfSetPoints", ValidationError(Rule(TagDataType.Double, Condition(Comparator.InRange, "5"))));
            // GreaterThan takes exactly one set point, so two are as wrong as InRange with one or
            // LessThanOrEqual with none.
            Assert.Equal("InvalidNumberOfSetPoints", ValidationError(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5", "6"))));
            Assert.Equal("InvalidNumberOfSetPoints", ValidationError(Rule(TagDataType.DateTime, Condition(Comparator.LessThanOrEqual))));
            // Severity 5 is above the range of one to four.
            Assert.Equal("InvalidSeverityLevel", ValidationError(Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5").With(severity: 5))));

            // Set points given high first and a severity of 0 still validate. The record sorts the
            // set points to 10 then 20 and stores severity 0 as 2.
            var record = new RuleRecord(Rule(TagDataType.Int, Condition(Comparator.OutOfRange, "20", "10").With(severity: 0)));
            Assert.Null(record.Validate());
            Assert.Equal(new List<string> { "10", "20" }, record.Conditions[0].SetPoints);
            Assert.Equal(2, record.Conditions[0].SeverityLevel);
        }

        [Fact]
        public void Conditions_and_notification_strategies_are_defined_in_one_place()
        {
            var both = Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5"));
            // The rule now has both a Conditions list and a single Condition.
            both.Condition = Condition(Comparator.LessThan, "1");
            Assert.Equal("InconsistentConditionDefinition", ValidationError(both));

            var strategies = Rule(TagDataType.Double, Condition(Comparator.GreaterThan, "5"));
            // Notification strategy ids set on the rule itself, next to a conditions list, count
            // as a second definition.
            strategies.NotificationStrategyIds = new List<string> { "n1" };
            Assert.Equal("InconsistentNotificationStrategyDefinition", ValidationError(strategies));
        }
    }
}
