/*
 * Tests rule files that the host reads from the environment's rules directory. Each test builds
 * its own TestEnvironment, writes JSON files into it, starts a HostProcess and polls the rules API
 * until the predefined rules appear. Helpers build a notification strategy and a rule keyed by
 * predefined ids, write files, query rules by that id and read back the persisted flag the host
 * stores in a file. The tests cover creation once per workspace and across restarts, workspaces
 * created later, and files that are empty, malformed or missing ids.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    [Collection("service")]
    public class PredefinedRuleTests
    {
        /// <summary>
        /// The strategy, its address group and its message template get ids derived from one
        /// string. For example, lab-email gives lab-email, lab-email-group and lab-email-template.
        /// </summary>
        private static JObject Strategy(string predefinedId) => JObject.FromObject(new
        {
            displayName = "Email the lab",
            properties = new { ninotificationPredefinedNotificationId = predefinedId },
            notificationConfigurations = new[]
            {
                new
                {
                    addressGroup = new { displayName = "Lab", properties = new { ninotificationPredefinedNotificationId = predefinedId + "-group" }, fields = new { toAddresses = new[] { "lab@example.com" } } },
                    messageTemplate = new { displayName = "Alarm", properties = new { ninotificationPredefinedNotificationId = predefinedId + "-template" }, fields = new { bodyTemplate = "<displayName>" } }
                }
            }
        });

        /// <summary>
        /// A null id leaves the properties empty, which gives a rule with no predefined id.
        /// </summary>
        private static JObject Rule(string predefinedId) => JObject.FromObject(new
        {
            searchPath = "*.Health.CPU",
            tagDataType = "DOUBLE",
            displayName = "CPU " + predefinedId,
            condition = new { setPoints = new[] { "90" }, comparator = "GREATER_THAN", deadband = "5", severityLevel = 3 },
            properties = predefinedId == null ? new JObject() : new JObject { ["nitagrulePredefinedRuleId"] = predefinedId }
        });

        private static string WriteFile(TestEnvironment environment, string name, object content)
        {
            Directory.CreateDirectory(environment.RulesDirectory);
            var path = Path.Combine(environment.RulesDirectory, name);
            // A string is written verbatim so that tests can place empty or malformed text. Any
            // other object is serialized as indented JSON.
            File.WriteAllText(path, content as string ?? JToken.FromObject(content).ToString());
            return path;
        }

        private static object RuleFile(JObject[] strategies, params JObject[] rules) => new { notificationStrategies = strategies, rules };

        /// <summary>
        /// Queries over HTTP with the default key and returns the matching rules from all the
        /// workspaces that the query reaches.
        /// </summary>
        private static JToken[] Predefined(TestEnvironment environment, string predefinedId) =>
            environment.Send(HttpMethod.Post, "nitagrule/v1/query-rules", body: new { properties = new { nitagrulePredefinedRuleId = predefinedId } }).Body["rules"].ToArray();

        /// <summary>
        /// Polls every 250 ms until at least count rules carry the id and fails after 45 seconds.
        /// The final query means the result may hold more than count.
        /// </summary>
        private static JToken[] AwaitPredefined(TestEnvironment environment, string predefinedId, int count)
        {
            var watch = Stopwatch.StartNew();
            while (Predefined(environment, predefinedId).Length < count)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(45), $"The predefined rule {predefinedId} was not created {count} times.");
                Thread.Sleep(250);
            }

            return Predefined(environment, predefinedId);
        }

        /// <summary>
        /// A missing or null flag casts to null and counts as not persisted.
        /// </summary>
        private static bool Persisted(string path) => (bool?)JObject.Parse(File.ReadAllText(path))["persisted"] == true;

        [Fact]
        public void Rule_files_create_their_strategies_once_and_their_rules_in_every_workspace_once()
        {
            using var environment = new TestEnvironment();
            // Both files define a strategy with the same id, lab-email, which must still be
            // created only once.
            var first = WriteFile(environment, "first.json", RuleFile(new[] { Strategy("lab-email") }, Rule("cpu-high")));
            WriteFile(environment, "second.json", RuleFile(new[] { Strategy("lab-email") }, Rule("cpu-low")));
            using (new HostProcess(environment))
            {
                // The environment has two workspaces, so each predefined rule is expected twice,
                // once per workspace.
                var rules = AwaitPredefined(environment, "cpu-high", 2);
                AwaitPredefined(environment, "cpu-low", 2);
                Assert.Equal(new[] { TestEnvironment.DefaultWorkspace, TestEnvironment.LabWorkspace }, rules.Select(r => (string)r["workspace"]).OrderBy(w => w));

                var strategies = environment.Send(HttpMethod.Post, "bus/NotificationGetNotificationStrategiesRequest", body: new { }).Body["notificationStrategies"];
                Assert.Single(strategies);
                Assert.Equal((string)strategies[0]["id"], (string)rules[0]["notificationStrategyIds"].Single());
                var configuration = strategies[0]["notificationConfigurations"].Single();
                // The stored configuration holds no inline address group. Instead, one separate
                // address group and one message template must exist.
                Assert.Null((string)configuration["addressGroup"]);
                Assert.Single(environment.Send(HttpMethod.Post, "bus/NotificationGetAddressGroupsRequest", body: new { }).Body["addressGroups"]);
                Assert.Single(environment.Send(HttpMethod.Post, "bus/NotificationGetMessageTemplatesRequest", body: new { }).Body["messageTemplates"]);
                Assert.True(Persisted(first));
                // The host rewrites the file with the persisted flag and keeps the full address
                // group content that was written.
                Assert.Equal("lab@example.com", (string)JObject.Parse(File.ReadAllText(first))["notificationStrategies"][0]["notificationConfigurations"][0]["addressGroup"]["fields"]["toAddresses"][0]);
            }

            using (new HostProcess(environment))
            {
                // A second host reading the now-persisted files must neither add the rules again
                // nor create the strategy. The 18-second wait gives it time to act before the
                // count is taken.
                Thread.Sleep(TimeSpan.FromSeconds(18));
                Assert.Equal(2, Predefined(environment, "cpu-high").Length);
                Assert.Empty(environment.Send(HttpMethod.Post, "bus/NotificationGetNotificationStrategiesRequest", body: new { }).Body["notificationStrategies"]);
            }
        }

        [Fact]
        public void A_new_workspace_gets_the_rules_of_persisted_files_only_in_that_workspace()
        {
            using var environment = new TestEnvironment();
            WriteFile(environment, "rules.json", RuleFile(new[] { Strategy("lab-email") }, Rule("cpu-high")));
            using (new HostProcess(environment))
            {
                AwaitPredefined(environment, "cpu-high", 2);
                // Creating a workspace through the user service must add the file's rule to that
                // workspace alone, which takes the count from 2 to 3 without a second strategy.
                var created = environment.Send(HttpMethod.Post, "niuser/v1/workspaces", body: new { name = "New line" });
                Assert.Equal(HttpStatusCode.OK, created.Status);

                var rules = AwaitPredefined(environment, "cpu-high", 3);
                Assert.Contains((string)created.Body["id"], rules.Select(r => (string)r["workspace"]));
                // Waits a while and counts again, so that a second copy in the new workspace would
                // show up as a count above 3.
                Thread.Sleep(1000);
                Assert.Equal(3, Predefined(environment, "cpu-high").Length);
                Assert.Single(environment.Send(HttpMethod.Post, "bus/NotificationGetNotificationStrategiesRequest", body: new { }).Body["notificationStrategies"]);

                // Rewrites the file as already persisted with a marker rule, an id-less rule and
                // cpu-high, then creates the Failed line workspace.
                var file = JObject.FromObject(RuleFile(new JObject[0], Rule("marker"), Rule(null), Rule("cpu-high")));
                file["persisted"] = true;
                WriteFile(environment, "rules.json", file);
                var failed = (string)environment.Send(HttpMethod.Post, "niuser/v1/workspaces", body: new { name = "Failed line" }).Body["id"];
                // The marker rule appearing once shows that the host has handled Failed line with
                // this file content.
                AwaitPredefined(environment, "marker", 1);
                Thread.Sleep(1000);
                file["rules"] = new JArray(Rule("cpu-high"));
                WriteFile(environment, "rules.json", file);
                environment.Send(HttpMethod.Post, "niuser/v1/workspaces", body: new { name = "Next line" });
                // The count of 5 is the earlier 3 plus one each for Failed line and Next line.
                Assert.Contains(failed, AwaitPredefined(environment, "cpu-high", 5).Select(r => (string)r["workspace"]));
            }
        }

        [Fact]
        public void Bad_rule_files_are_skipped_without_stopping_the_others()
        {
            using var environment = new TestEnvironment();
            // The letter prefixes make every bad file sort before the good one.
            var empty = WriteFile(environment, "a-empty.json", "");
            var invalid = WriteFile(environment, "b-invalid.json", "{ \"rules\": [ ");
            var noRuleId = WriteFile(environment, "c-no-rule-id.json", RuleFile(new JObject[0], Rule("kept"), Rule(null)));
            var strategy = Strategy("no-id");
            strategy["properties"] = new JObject();
            var noStrategyId = WriteFile(environment, "d-no-strategy-id.json", RuleFile(new[] { strategy }, Rule("unnotified")));
            var good = WriteFile(environment, "e-good.json", RuleFile(new[] { Strategy("lab-email") }, Rule("cpu-high")));
            using (new HostProcess(environment))
            {
                AwaitPredefined(environment, "cpu-high", 2);
                var unnotified = AwaitPredefined(environment, "unnotified", 2);
                // The strategy without a predefined id creates nothing. Its rule is still created
                // in both workspaces with no strategy ids, and the file is marked persisted.
                Assert.Empty(unnotified[0]["notificationStrategyIds"]);
                // The id-less rule in the same file does not stop the kept rule from being created
                // in both workspaces.
                Assert.Equal(2, Predefined(environment, "kept").Length);

                // The empty file and the malformed file are left exactly as they were written.
                Assert.Equal("", File.ReadAllText(empty));
                Assert.Equal("{ \"rules\": [ ", File.ReadAllText(invalid));
                // A file holding a rule with no predefined id is not marked persisted, even though
                // its other rule was created.
                Assert.False(Persisted(noRuleId));
                Assert.True(Persisted(noStrategyId));
                Assert.True(Persisted(good));
            }
        }
    }
}
