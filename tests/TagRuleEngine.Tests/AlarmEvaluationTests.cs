/*
 * Drives the tag rule engine end to end through a shared test service: rules are created and
 * changed over the nitagrule/v1 routes, tag values and timer callbacks are posted as bus messages,
 * and each rule's alarm instances are read back. Where an alarm is expected, Await waits on a
 * predicate over a rule's instances; where nothing should happen, Alarms.Settle runs first and For
 * reads the instances.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, and gives them the same
    /// ServiceFixture, so rules from earlier tests stay in the service.
    /// </summary>
    [Collection("service")]
    public class AlarmEvaluationTests
    {
        private readonly TestEnvironment _service;

        public AlarmEvaluationTests(ServiceFixture fixture)
        {
            _service = fixture.Environment;
        }

        /// <summary>
        /// Gives minion-1.t plus 12 hex digits, e.g. minion-1.t3fa9c01b27de; the fresh fragment
        /// keeps one test's rules off another's tags, and the fixed ten-character prefix lets
        /// callers cut paths by position.
        /// </summary>
        private static string Unique() => "minion-1.t" + Guid.NewGuid().ToString("N").Substring(0, 12);

        private string Create(object rule) => (string)_service.Send(HttpMethod.Post, "nitagrule/v1/rules", body: rule).Body["id"];

        /// <summary>
        /// Without conditions the rule gets one: greater than 50, deadband 5, severity 2.
        /// </summary>
        private static object DoubleRule(string searchPath, string workspace = null, bool disabled = false, params object[] conditions)
        {
            return new
            {
                searchPath,
                tagDataType = "DOUBLE",
                workspace,
                disabled,
                conditions = conditions.Length > 0 ? conditions : new object[] { new { setPoints = new[] { "50" }, comparator = "GREATER_THAN", deadband = "5", severityLevel = 2 } }
            };
        }

        [Fact]
        public void New_tag_values_raise_update_and_clear_an_alarm_instance()
        {
            var tag = Unique();
            // Substring(10) drops the ten-character minion-1.t, so minion-1.t3fa9c01b27de is
            // searched as minion-1.*3fa9c01b27de. The two conditions overlap above 90.
            var id = Create(new
            {
                searchPath = tag.Split('.')[0] + ".*" + tag.Substring(10),
                tagDataType = "DOUBLE",
                displayName = "Hot",
                alarmInstanceDisplayNameTemplate = "<system> <units> <value>",
                alarmInstanceDescriptionTemplate = "Rule <nitagruleRuleId> on <minionId> at <site>",
                properties = new { site = "A" },
                keywords = new[] { "rk" },
                conditions = new object[]
                {
                    new { setPoints = new[] { "50" }, comparator = "GREATER_THAN", deadband = "5", severityLevel = 2, notificationStrategyIds = new[] { "warn" } },
                    new { setPoints = new[] { "90" }, comparator = "GREATER_THAN", deadband = "5", severityLevel = 4, notificationStrategyIds = new[] { "page" } }
                }
            });
            var now = DateTime.UtcNow;
            // One broadcast carries two values, 60 a minute before 95; the wait below expects a
            // transition for each.
            _service.Send(HttpMethod.Post, "bus/TagNewTagsIngestedBroadcast", body: new
            {
                updates = new[]
                {
                    new
                    {
                        tag = new { path = tag, type = "DOUBLE", workspace = TestEnvironment.DefaultWorkspace, properties = new { units = "C" }, keywords = new[] { "tk" } },
                        updates = new[] { new { value = new { type = "DOUBLE", value = "95" }, timestamp = now }, new { value = new { type = "DOUBLE", value = "60" }, timestamp = now.AddMinutes(-1) } }
                    }
                }
            });

            var instance = _service.Await(id, i => i.Count == 1 && i[0]["transitions"].Count() == 2).Single();
            Assert.Equal($"{id}.1.{tag}", (string)instance["alarmId"]);
            Assert.True((bool)instance["active"]);
            // 95 passes both setpoints, and the instance reports the severity 4 condition with its
            // strategy page, not warn.
            Assert.Equal(4, (int)instance["currentSeverityLevel"]);
            Assert.Equal("Greater than '90'", (string)instance["condition"]);
            // Template trace: <system> is Test Stand 1 for minion-1, <units> is C from the tag's
            // properties, <value> is the latest value 95.
            Assert.Equal("Test Stand 1 C 95", (string)instance["displayName"]);
            Assert.Equal($"Rule {id} on minion-1 at A", (string)instance["description"]);
            Assert.Equal(new[] { "rk", "tk" }, instance["keywords"].Select(k => (string)k));
            Assert.Equal(new[] { "page" }, instance["notificationStrategyIds"].Select(k => (string)k));
            var properties = (JObject)instance["properties"];
            Assert.Equal(("A", "1", "95", "DOUBLE", "minion-1", "Test Stand 1"),
                ((string)properties["site"], (string)properties["nitagruleRuleVersion"], (string)properties["value"], (string)properties["valueType"], (string)properties["minionId"], (string)properties["system"]));

            // 48 is under the setpoint 50 but above 50 − 5 = 45, so the deadband keeps the alarm
            // set and adds no transition; 40 below falls under 45 and clears it.
            _service.Ingest(tag, "48", DateTime.UtcNow);
            Alarms.Settle();
            var transitions = _service.For(id).Single()["transitions"];
            Assert.Equal(new[] { "SET", "SET" }, transitions.Select(t => (string)t["transitionType"]));

            _service.Ingest(tag, "40", DateTime.UtcNow);
            Assert.False((bool)_service.Await(id, i => !(bool)i[0]["active"]).Single()["active"]);

            // Null fields drop the template, keywords and properties, so after the value 70 the
            // display name falls back to the tag path.
            _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{id}", body: new { alarmInstanceDisplayNameTemplate = (string)null, keywords = (string[])null, properties = (object)null });
            _service.Ingest(tag, "70", DateTime.UtcNow);
            _service.Await(id, i => i.Any(x => (bool)x["active"] && (string)x["displayName"] == tag));
        }

        [Fact]
        public void Tags_raise_nothing_for_disabled_rules_rules_of_other_workspaces_or_no_rule()
        {
            var tag = Unique();
            // Both rules match the tag exactly, but one is disabled and the other watches the lab
            // workspace, so 99 must raise neither.
            var disabled = Create(DoubleRule(tag, disabled: true));
            var lab = Create(DoubleRule(tag, TestEnvironment.LabWorkspace));
            _service.Ingest(tag, "99", DateTime.UtcNow);
            _service.Ingest("unwatched." + tag, "99", DateTime.UtcNow);
            // Settle comes first because an absence of instances is not something Await could wait
            // for.
            Alarms.Settle();
            Assert.Empty(_service.For(disabled));
            Assert.Empty(_service.For(lab));
        }

        [Fact]
        public void Creating_duplicating_and_updating_rules_evaluate_current_values_at_once()
        {
            var tag = Unique();
            // Substring(8) drops minion-1, so other lies on system minion-9, e.g.
            // minion-9.t0b7e41c9a25f.
            var other = "minion-9" + Unique().Substring(8);
            _service.Ingest(tag, "70", DateTime.UtcNow);
            _service.Ingest(other, "99", DateTime.UtcNow);
            Alarms.Settle();

            // The value 70 was ingested before the rule existed, so creating the rule must
            // evaluate it at once.
            var id = Create(DoubleRule(tag));
            Assert.True((bool)_service.Await(id, i => i.Count == 1).Single()["active"]);

            // The reply maps each source id to its copy's id; the copy's alarm id starts with its
            // own id.
            var copy = (string)_service.Send(HttpMethod.Post, "nitagrule/v1/duplicate-rules", body: new { ids = new[] { id }, workspace = TestEnvironment.DefaultWorkspace }).Body["duplicatedIds"][id];
            Assert.Equal($"{copy}.1.{tag}", (string)_service.Await(copy, i => i.Count == 1).Single()["alarmId"]);

            // With setpoint 80 the current 70 is below 80 − 5 = 75, so the copy's alarm clears.
            _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{copy}", body: new { conditions = new[] { new { setPoints = new[] { "80" }, comparator = "GREATER_THAN", deadband = "5" } } });
            _service.Await(copy, i => !(bool)i.Single()["active"]);

            // Moving the search path closes the old tag's instance and raises one for 99 on
            // minion-9; the wait needs two instances, each with a transition, and exactly one
            // active.
            _service.Send(HttpMethod.Put, $"nitagrule/v1/rules/{id}", body: new { searchPath = other });
            var instances = _service.Await(id, i => i.Count == 2 && i.All(x => x["transitions"].Count() >= 1) && i.Count(x => (bool)x["active"]) == 1);
            Assert.False((bool)instances.Single(i => (string)i["alarmId"] == $"{id}.1.{tag}")["active"]);
            Assert.Equal("CLOSED", (string)instances.Single(i => (string)i["alarmId"] == $"{id}.1.{tag}")["transitions"].Last()["transitionType"]);
            // The middle part of the alarm id goes from 1 to 2 after the rule's update.
            var moved = instances.Single(i => (string)i["alarmId"] == $"{id}.2.{other}");
            Assert.True((bool)moved["active"]);
            Assert.Equal("minion-9", (string)moved["properties"]["system"]);
        }

        [Fact]
        public void Deleting_rules_deletes_their_alarm_instances_as_the_deletion_option_says()
        {
            // Makes a rule over tag.* with three children at 99, then drops c to 0: two active
            // instances and one cleared.
            string RuleWithThreeAlarmsOneCleared()
            {
                var tag = Unique();
                var id = Create(DoubleRule(tag + ".*"));
                foreach (var name in new[] { "a", "b", "c" })
                {
                    _service.Ingest($"{tag}.{name}", "99", DateTime.UtcNow);
                }

                _service.Await(id, i => i.Count == 3);
                _service.Ingest($"{tag}.c", "0", DateTime.UtcNow);
                _service.Await(id, i => i.Count(x => !(bool)x["active"]) == 1);
                return id;
            }

            var all = RuleWithThreeAlarmsOneCleared();
            Assert.Equal(System.Net.HttpStatusCode.NoContent, _service.Send(HttpMethod.Delete, $"nitagrule/v1/rules/{all}").Status);
            Assert.Empty(_service.For(all));

            var active = RuleWithThreeAlarmsOneCleared();
            // PRESERVE_ACTIVE_INSTANCES keeps the two active instances and removes the cleared
            // one.
            _service.Send(HttpMethod.Delete, $"nitagrule/v1/rules/{active}", body: new { deletionOption = "PRESERVE_ACTIVE_INSTANCES" });
            Assert.Equal(2, _service.For(active).Count(i => (bool)i["active"]));
            Assert.Equal(2, _service.For(active).Count);

            var preserved = RuleWithThreeAlarmsOneCleared();
            _service.Send(HttpMethod.Post, "nitagrule/v1/delete-rules", body: new { ids = new[] { preserved }, deletionOption = "PRESERVE_ALL_INSTANCES" });
            Assert.Equal(3, _service.For(preserved).Count);
        }

        [Fact]
        public void The_timer_re_evaluates_relative_time_rules_and_ignores_other_tokens()
        {
            var tag = Unique();
            var id = Create(new
            {
                searchPath = tag,
                tagDataType = "DATE_TIME",
                conditions = new[] { new { setPoints = new[] { "00:00:00" }, comparator = "LESS_THAN_OR_EQUAL", deadband = "0" } }
            });
            // The value is 4 seconds ahead, so at ingestion it is not yet at or before now; after
            // the 4.5-second sleep it is half a second past, but nothing has re-evaluated it.
            var soon = DateTime.UtcNow.AddSeconds(4).ToString("o");
            _service.Ingest(tag, soon, DateTime.UtcNow, "DATE_TIME");
            System.Threading.Thread.Sleep(4500);

            // A callback with another token must not trigger re-evaluation;
            // TagRuleEngine.TimerLapped below does.
            _service.Send(HttpMethod.Post, "bus/TimerCallbackResponseRoutedMessage", body: new { token = "Someone.Else" });
            Alarms.Settle();
            Assert.Empty(_service.For(id));

            _service.Send(HttpMethod.Post, "bus/TimerCallbackResponseRoutedMessage", body: new { token = "TagRuleEngine.TimerLapped" });
            var instance = _service.Await(id, i => i.Count == 1).Single();
            Assert.Equal("Less than or equal to 'current time'", (string)instance["condition"]);
            Assert.Equal("DATE_TIME", (string)instance["properties"]["valueType"]);
        }
    }
}
