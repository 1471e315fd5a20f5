using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    /// <summary>Tag values and alarm instances as a caller reaches them through the bus.</summary>
    internal static class Alarms
    {
        public static void Ingest(this TestEnvironment service, string path, string value, DateTime timestamp, string type = "DOUBLE",
            string workspace = TestEnvironment.DefaultWorkspace, object properties = null, string[] keywords = null)
        {
            var update = new
            {
                tag = new { path, type, workspace, properties = properties ?? new { }, keywords = keywords ?? new string[0] },
                updates = new[] { new { value = new { type, value }, timestamp = timestamp.ToString("o", CultureInfo.InvariantCulture) } }
            };
            service.Send(HttpMethod.Post, "bus/TagNewTagsIngestedBroadcast", body: new { updates = new[] { update } });
        }

        /// <summary>Every instance raised for the rule, read a page at a time.</summary>
        public static List<JToken> For(this TestEnvironment service, string ruleId)
        {
            var instances = new List<JToken>();
            while (true)
            {
                var page = service.Send(HttpMethod.Post, "bus/AlarmInstanceQueryRequest", body: new
                {
                    filter = new { filters = "PROPERTIES", properties = new { nitagruleRuleId = ruleId } },
                    skip = instances.Count
                }).Body;
                instances.AddRange(page["filterMatches"]);
                if (!page["filterMatches"].Any() || instances.Count >= (int)page["totalCount"])
                {
                    return instances;
                }
            }
        }

        /// <summary>Waits until the rule's instances satisfy the condition, then returns them.</summary>
        public static List<JToken> Await(this TestEnvironment service, string ruleId, Func<List<JToken>, bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var instances = service.For(ruleId);
                if (condition(instances))
                {
                    return instances;
                }

                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), $"Alarm instances of {ruleId} never got there: {new JArray(instances)}");
                Thread.Sleep(100);
            }
        }

        /// <summary>Gives the service time to act on what was sent, for checks that nothing happened.</summary>
        public static void Settle() => Thread.Sleep(1500);
    }
}
